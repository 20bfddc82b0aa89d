/*
 * Caches endpoint addresses by entity type and cloud id, so that repeat lookups skip the call to
 * IJamServicesClient. Both lookups first try Find, which returns a stored address only while its
 * expiry lies ahead. On a miss they ask the service and hand the answer to Keep, which stores only
 * non-null addresses, expiring at UtcNow plus WppEntityCacheTimeout. Two callers missing at once
 * both call the service, and the later write wins. Expired entries stay in the dictionary until a
 * later miss overwrites them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// Keeps each endpoint found, by entity type and cloud id, for WppEntityCacheTimeout.
    /// </summary>
    internal class WppEntityCache : IWppEntityCache
    {
        private readonly IWppSettingsSource wppSettingsSource;
        private readonly IJamServicesClient jamServicesClient;
        private readonly ConcurrentDictionary<string, Tuple<Uri, DateTime>> entities = new ConcurrentDictionary<string, Tuple<Uri, DateTime>>();

        public WppEntityCache(IWppSettingsSource wppSettingsSource, IJamServicesClient jamServicesClient)
        {
            this.wppSettingsSource = wppSettingsSource;
            this.jamServicesClient = jamServicesClient;
        }

        public async Task<Uri> GetWppUriAsync(string entityType, string cloudId, WppRequestData requestData, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var kept = this.Find(entityType, cloudId);
            if (kept != null)
            {
                return kept;
            }

            var entityUri = await this.jamServicesClient.GetEntityUriAsync(entityType, cloudId, authSettings, cancellationToken).ConfigureAwait(false);
            this.Keep(entityType, cloudId, entityUri);
            return entityUri;
        }

        public async Task<EntityUriResponse> GetWppUriResponseAsync(string entityType, string cloudId, WppRequestData requestData, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var kept = this.Find(entityType, cloudId);
            if (kept != null)
            {
                // A hit can only say Found with the kept address, since no message or other status
                // is kept.
                return new EntityUriResponse { EntityUri = kept, Status = EntityUriResponseStatus.Found };
            }

            var response = await this.jamServicesClient.GetEntityUriResponseAsync(entityType, cloudId, authSettings, cancellationToken).ConfigureAwait(false);
            // A NotFound answer carries no address, so nothing is kept and the next lookup asks
            // the service again.
            this.Keep(entityType, cloudId, response.EntityUri);
            return response;
        }

        private Uri Find(string entityType, string cloudId)
        {
            Tuple<Uri, DateTime> entity;
            // The key joins type and id, e.g. "device_status_v2/printer-1"; expiry is compared in
            // UTC, as Keep writes it.
            return this.entities.TryGetValue(entityType + "/" + cloudId, out entity) && entity.Item2 > DateTime.UtcNow ? entity.Item1 : null;
        }

        private void Keep(string entityType, string cloudId, Uri entityUri)
        {
            if (entityUri != null)
            {
                this.entities[entityType + "/" + cloudId] = Tuple.Create(entityUri, DateTime.UtcNow + this.wppSettingsSource.WppEntityCacheTimeout);
            }
        }
    }
}
