/*
 * Remembers cloud ids found unknown until WppInvalidCloudIdCacheTimeout passes, so callers can
 * check an id before relaying. Every read and write of the plain dictionary holds a lock on it;
 * AddToList calls IsOnList inside that lock, which works because C# locks are re-entrant. Only the
 * first add of an id within its timeout returns true and starts InActivateCloudIdAsync, which
 * happens outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// Keeps each cloud id found unknown for WppInvalidCloudIdCacheTimeout, and has the relay
    /// service inactivate it.
    /// </summary>
    internal class WppInvalidCloudIdCache : IWppInvalidCloudIdCache
    {
        private readonly IWppSettingsSource wppSettingsSource;
        private readonly IJamServicesClient jamServicesClient;
        private readonly Dictionary<string, DateTime> cloudIds = new Dictionary<string, DateTime>();

        public WppInvalidCloudIdCache(IWppSettingsSource wppSettingsSource, IJamServicesClient jamServicesClient)
        {
            this.wppSettingsSource = wppSettingsSource;
            this.jamServicesClient = jamServicesClient;
        }

        public bool IsOnList(string cloudId)
        {
            DateTime keptUntil;
            lock (this.cloudIds)
            {
                return this.cloudIds.TryGetValue(cloudId, out keptUntil) && keptUntil > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The inactivation is started, not awaited, since this call is synchronous.
        /// </summary>
        public bool AddToList(string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            lock (this.cloudIds)
            {
                if (this.IsOnList(cloudId))
                {
                    return false;
                }

                // The expiry is stored in UTC and compared against UtcNow in IsOnList.
                this.cloudIds[cloudId] = DateTime.UtcNow + this.wppSettingsSource.WppInvalidCloudIdCacheTimeout;
            }

            this.jamServicesClient.InActivateCloudIdAsync(cloudId, authSettings, cancellationToken);
            return true;
        }
    }
}
