/*
 * Collects, for one relayed request, the fields the trace lines print through ToString.
 * FromRequest builds it from the caller's HttpRequestMessage. It rejects a relative URI and maps
 * the x-hp-request-type header to WppRequestType. It also records the host, starts Attempts at
 * zero, draws a new session id and turns the request into raw bytes through WppContent. It leaves
 * the three status code fields null.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// What is known of one relayed request and its outcome, written to the trace lines.
    /// </summary>
    internal class WppRequestData
    {
        public string WppCloudId { get; set; }
        public int? Attempts { get; set; }
        public WppRequestType? RequestType { get; set; }
        public string ResourceHost { get; set; }
        public WppContent Content { get; set; }
        public string SessionId { get; set; }
        public HttpStatusCode? WppStatusCode { get; set; }
        public HttpStatusCode? DeviceStatusCode { get; set; }
        public WppInternalErrorCode? WppInternalStatusCode { get; set; }

        /// <summary>
        /// Reads the caller's request; a request without an absolute URI throws.
        /// </summary>
        public static async Task<WppRequestData> FromRequest(HttpRequestMessage request, string cloudId, CancellationToken cancellationToken)
        {
            // The null-conditional sends both a null request and a null URI to this one check.
            Guard.ArgumentNotNull(request?.RequestUri, nameof(request));
            if (!request.RequestUri.IsAbsoluteUri)
            {
                throw new ArgumentException("The request needs an absolute URI.", nameof(request));
            }

            WppRequestType? requestType = null;
            if (request.Headers.TryGetValues("x-hp-request-type", out var values))
            {
                // Only the first header value is matched, ignoring case. A value naming no member
                // gives Unknown, and a missing header leaves RequestType null.
                var name = Enum.GetNames(typeof(WppRequestType)).FirstOrDefault(n => string.Equals(n, values.First(), StringComparison.OrdinalIgnoreCase));
                requestType = name == null ? WppRequestType.Unknown : (WppRequestType)Enum.Parse(typeof(WppRequestType), name);
            }

            return new WppRequestData
            {
                WppCloudId = cloudId,
                Attempts = 0,
                RequestType = requestType,
                ResourceHost = request.RequestUri.Host,
                SessionId = Guid.NewGuid().ToString(),
                Content = await WppContent.FromRequestAsync(request, cancellationToken).ConfigureAwait(false)
            };
        }

        public override string ToString()
        {
            // Casting to int? prints codes as numbers such as 404 rather than names, and a null
            // code prints as nothing.
            return $"wppCloudId={WppCloudId}, sessionId={SessionId}, requestType={RequestType}, resourceHost={ResourceHost}, attempts={Attempts}, "
                + $"wppStatusCode={(int?)WppStatusCode}, deviceStatusCode={(int?)DeviceStatusCode}, wppInternalStatusCode={WppInternalStatusCode}";
        }
    }
}
