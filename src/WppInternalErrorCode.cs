/*
 * Enumerates nine named internal error codes, followed by a final Unknown member.
 */
namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal enum WppInternalErrorCode
    {
        AVDBD101400,
        AVDBD102404,
        AVDBD101404,
        AVDBD100409,
        AVDBD100500,
        AVDBD101500,
        AVDBD100400,
        AVDBD100404,
        AVDBD100503,

        Unknown
    };
}
