/*
 * Request type names SNMP, WS, LEDM and CDM, plus a final Unknown.
 */
namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal enum WppRequestType
    {
        SNMP,
        WS,
        LEDM,
        CDM,
        Unknown
    };
}
