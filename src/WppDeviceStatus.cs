namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// The body of the device_status_v2 endpoint, e.g. {"connectionState":"online","lastSeenTime":"…"}.
    /// </summary>
    internal class WppDeviceStatus
    {
        public WppDeviceConnectionState ConnectionState { get; set; }

        public string LastSeenTime { get; set; }
    }
}
