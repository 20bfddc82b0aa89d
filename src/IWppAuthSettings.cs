/*
 * Exposes an HTTP authentication header value, which every client call receives.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace IXVEVO.JamServices.Libraries.Wpp
{
	public interface IWppAuthSettings
	{
		AuthenticationHeaderValue HeaderValue { get; }
	}
}
