/*
 * Device connection states whose EnumMember values give their lowercase serialized names.
 */
using System.Runtime.Serialization;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal enum WppDeviceConnectionState
    {
        [EnumMember(Value = "online")]
        Online,

        [EnumMember(Value = "offline")]
        Offline,
    }
}
