using System.Net.Http.Headers;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// Internal implementation of the AuthenticationHeaderValue object.
    /// This is handy to keep the primary interface open for flexibility.
    /// </summary>
    class WppAuthSettings : IWppAuthSettings
    {
        /// <summary>
        /// The authentication header value.
        /// </summary>
        public AuthenticationHeaderValue HeaderValue { get; set; }
    }
}
