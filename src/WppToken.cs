using System;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// The relay token sent as the Bearer value to the device endpoints.
    /// </summary>
    public class WppToken
    {
        public WppToken()
        {
            Value = "";
            ExpirationDate = DateTime.MinValue;
        }

        /// <summary>Get the current token in the structure</summary>
        /// <returns>The current token which may be empty and expired.</returns>
        public string Value { get; set; }

        /// <summary>Get the expiry date of the token, in local time</summary>
        /// <returns>The expiry date of the token.</returns>
        public DateTime ExpirationDate { get; set; }

        /// <summary>Determine if the token is valid and not expired at the call time.</summary>
        /// <returns>True if the token has a valid expiration and is not empty.</returns>
        public bool IsValid
        {
            get { return !string.IsNullOrWhiteSpace(this.Value) && this.ExpirationDate > DateTime.Now; }
        }
    }
}
