using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// The device request as the relay carries it: the raw HTTP request, the mirror of the raw
    /// device response that FromWppResponseAsync parses.
    /// </summary>
    internal class WppContent
    {
        private readonly byte[] rawRequest;

        private WppContent(byte[] rawRequest)
        {
            this.rawRequest = rawRequest;
        }

        /// <summary>
        /// Request line, the request's and its content's headers, a blank line, then the body.
        /// </summary>
        public static async Task<WppContent> FromRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var head = new StringBuilder($"{request.Method} {request.RequestUri.PathAndQuery} HTTP/{request.Version}\r\n");
            var headers = request.Content == null ? request.Headers : request.Headers.Concat(request.Content.Headers);
            foreach (var header in headers)
            {
                head.Append($"{header.Key}: {string.Join(", ", header.Value)}\r\n");
            }

            head.Append("\r\n");
            var body = request.Content == null
                ? new byte[0]
                : await request.Content.ReadAsByteArrayAsync().WithCancellation(cancellationToken).ConfigureAwait(false);
            return new WppContent(Encoding.UTF8.GetBytes(head.ToString()).Concat(body).ToArray());
        }

        public HttpContent CreateHttpContent()
        {
            return new ByteArrayContent(this.rawRequest);
        }
    }
}
