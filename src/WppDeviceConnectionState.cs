namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal enum WppDeviceConnectionState
    {
        /// <summary>
        /// The attribute holds the text the service uses for each state.
        /// </summary>
        [WppApiEnum("online")]
        Online,

        [WppApiEnum("offline")]
        Offline,
    }
}
