/*
 * Reads one relay error entry: Json.NET passes the "code" string to the private setter, which maps
 * it to WppInternalErrorCode by exact, case-sensitive name. A null or unlisted code, such as
 * "AVDBD999999", becomes Unknown.
 */
using System;
using Newtonsoft.Json;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal class WppError
    {
        [JsonIgnore]
        public WppInternalErrorCode Code { get; set; }

        /// <summary>
        /// A code that names no WppInternalErrorCode value becomes Unknown.
        /// </summary>
        [JsonProperty("code")]
        private string CodeText
        {
            set
            {
                this.Code = value != null && Enum.IsDefined(typeof(WppInternalErrorCode), value)
                    ? (WppInternalErrorCode)Enum.Parse(typeof(WppInternalErrorCode), value)
                    : WppInternalErrorCode.Unknown;
            }
        }
    }
}
