/*
 * Public source of WPP settings: retry policy, delay and count, two cache timeouts, the service
 * URI and a web proxy.
 */
using System;
using System.Net;

namespace IXVEVO.JamServices.Libraries.Wpp
{
	public interface IWppSettingsSource
	{
        double[] WppRetryPolicy { get; }
		TimeSpan WppRetryDelay { get; }
		int WppRetries { get; }

		TimeSpan WppInvalidCloudIdCacheTimeout { get; }

		TimeSpan WppEntityCacheTimeout { get; }

		string JamServicesUri { get; }

		IWebProxy WebProxy { get; }
	}
}
