/*
 * Internal asynchronous client contract in which every call takes an IWppAuthSettings and a
 * CancellationToken. It covers generic JSON post, typed get and delete by sub-path, entity URI
 * lookup by entity type and cloud ID, cloud ID deactivation, and token acquisition.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal interface IJamServicesClient
    {
        /// <summary>
        /// Returns the raw HttpResponseMessage, whereas GetAsync deserializes into T.
        /// </summary>
        Task<HttpResponseMessage> PostJsonAsync<T>(string subPath, T content, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task<T> GetAsync<T>(string subPath, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task<HttpResponseMessage> DeleteAsync(string subPath, IWppAuthSettings authSettings, CancellationToken cancellationToken);

        Task<Uri> GetEntityUriAsync(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        /// <summary>
        /// Same inputs as GetEntityUriAsync, but yields an EntityUriResponse instead of a bare Uri.
        /// </summary>
        Task<EntityUriResponse> GetEntityUriResponseAsync(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task InActivateCloudIdAsync(string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);

        Task<WppToken> AcquireTokenAsync(IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task<WppAccessToken> AcquireAccessTokenAsync(IWppAuthSettings authSettings, CancellationToken cancellationToken);
    }
}
