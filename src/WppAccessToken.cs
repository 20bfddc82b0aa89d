#region

using System;

#endregion

namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal class WppAccessToken
    {
        public static readonly TimeSpan ExpiryBuffer = TimeSpan.FromSeconds(5);

        public WppAccessToken()
        {
            AccessToken = "";
            // Adding the buffer to MinValue keeps the expiry date a buffer's width above the
            // lowest DateTime, so subtracting ExpiryBuffer from it cannot underflow; the empty
            // token still makes IsValid false.
            ExpirationDate = DateTime.MinValue + ExpiryBuffer;
        }

        public WppAccessToken(string accessToken, DateTime expiration)
        {
            this.AccessToken = accessToken;
            this.ExpirationDate = expiration;
        }

        /// <summary>Get the current token in the structure</summary>
        /// <returns>The current token which may be empty and expired.</returns>
        public string AccessToken { get; set; }

        /// <summary>Get the expiry date of the token</summary>
        /// <returns>The expiry date of the token.</returns>
        public DateTime ExpirationDate { get; set; }

        /// <summary>Determine if the token is valid and not expired at the call time.</summary>
        /// <returns>True if the token has a valid expiration and is not empty.</returns>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.AccessToken))
                    return false;
                // Expiry is compared with local time, so the expiration date must be given in
                // local time as well; a date equal to now already counts as expired.
                if (this.ExpirationDate <= DateTime.Now)
                    return false;

                return true;
            }
        }

        public string SafeValue
        {
            get
            {
                // The placeholder never contains any part of the token, so it can be logged;
                // whitespace-only tokens count as empty, the same as in IsValid.
                var tokenContent = "<hidden>";
                if (string.IsNullOrWhiteSpace(this.AccessToken))
                    tokenContent = "<empty>";
                return tokenContent;
            }
        }
    }
}
