/*
 * Internal contract for entity URI lookups by entity type and cloud ID, which also takes
 * WppRequestData. One method returns a Uri and the other an EntityUriResponse.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    internal interface IWppEntityCache
    {
        Task<Uri> GetWppUriAsync(string entityType, string cloudId, WppRequestData requestData, IWppAuthSettings authSettings, CancellationToken cancellationToken);
        Task<EntityUriResponse> GetWppUriResponseAsync(string entityType, string cloudId, WppRequestData requestData, IWppAuthSettings authSettings, CancellationToken cancellationToken);
    }
}
