/*
 * Public disposable client contract for sending HTTP requests on behalf of a cloud ID, pinging,
 * looking up entity URIs and fetching tokens. Most calls take IWppAuthSettings and a
 * CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    public interface IWppClient : IDisposable
    {
        Task<HttpResponseMessage> SendHttpAsync(string cloudId, HttpRequestMessage request, IWppAuthSettings authSettings, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PingAsync(string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        /// <summary>
        /// This overload pings a given status URI with an existing WppToken instead of auth
        /// settings.
        /// </summary>
        Task<HttpResponseMessage> PingAsync(string cloudId, Uri statusUri, WppToken token, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the URI as a string, unlike the internal client's Uri result.
        /// </summary>
        Task<string> GetEntityUri(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task<EntityUriResponse> GetEntityUriResponse(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken);

        /// <summary>
        /// Both token methods return string results.
        /// </summary>
        Task<string> GetWppToken(IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task<string> GetWppAccessToken(IWppAuthSettings authSettings, CancellationToken cancellationToken);
    }
}
