/*
 * Sends requests to the WPP cloud service for a given cloud ID, resolving that ID's endpoint
 * through an entity cache and attaching a bearer token. SendHttpAsync turns an incoming request
 * into WppRequestData and hands it to ExecuteRequestAsync. That method checks the invalid-cloud-ID
 * cache, resolves the databridge URI, builds an authenticated POST and retries on selected status
 * codes with delays taken from the settings. The PingAsync overloads query a device_status_v2
 * endpoint and map the reported connection state to 200 or 503. The bearer token, access token and
 * tracer are static, so every instance in the process reads and replaces the same ones.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// Wraps a single HttpClient whose lifetime ends with Dispose, together with the caches and
    /// token service built around it.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class WppClient : IWppClient, IDisposable
    {
        /// <summary>
        /// Shared with the JamServicesClient and the caches created in the constructor, so
        /// disposing this client also cuts them off from the network.
        /// </summary>
        internal readonly HttpClient httpClient;
        internal readonly IJamServicesClient jamServicesClient;

        private readonly IWppEntityCache wppEntityCache;
        private readonly IWppInvalidCloudIdCache wppInvalidCloudIdCache;
        private readonly IWppSettingsSource wppSettingsSource;

        private static readonly object httpClientLock = new object();
        private static readonly object tracerLock = new object();

        private static readonly object wppTokenLock = new object();
        /// <summary>
        /// Static and so shared by every WppClient in the process; reads and writes go through
        /// wppTokenLock, and a 401 from any instance replaces it for all of them.
        /// </summary>
        internal static WppToken _wppToken = new WppToken();

        private static readonly object wppAccessTokenLock = new object();
        /// <summary>
        /// Static like _wppToken and guarded by wppAccessTokenLock; its expiration is shortened
        /// when stored, see GetWppAccessTokenInternal.
        /// </summary>
        internal static WppAccessToken _wppAccessToken = new WppAccessToken();

        private static ITracer _tracer;

        /// <summary>
        /// Created lazily with double-checked locking so concurrent first callers build only one
        /// tracer, using the TracerSupport that the constructor set.
        /// </summary>
        private static ITracer Tracer
        {
            get
            {
                if (_tracer == null)
                {
                    lock (tracerLock)
                    {
                        if (_tracer == null)
                        {
                            _tracer = InstrumentationFactory.CreateTracer(typeof(WppClient));
                        }
                    }
                }

                return _tracer;
            }
        }

        /// <summary>
        /// Public entry point: every collaborator is left null so the internal constructor builds
        /// the default HttpClient, JamServicesClient and both caches.
        /// </summary>
        public WppClient(
            IWppSettingsSource wppSettingsSource,
            ITracerSupport tracerSupport)
            : this(
                  jamServicesClient: null,
                  wppEntityCache: null,
                  wppInvalidCloudIdCache: null,
                  wppSettingsSource: wppSettingsSource,
                  tracerSupport: tracerSupport,
                  clientHandler: null)
        {
        }

        internal WppClient(
            IJamServicesClient jamServicesClient,
            IWppEntityCache wppEntityCache,
            IWppInvalidCloudIdCache wppInvalidCloudIdCache,
            IWppSettingsSource wppSettingsSource,
            ITracerSupport tracerSupport,
            HttpClientHandler clientHandler,
            HttpClient httpClient = null)
        {
            Guard.ArgumentNotNull(wppSettingsSource, nameof(wppSettingsSource));
            this.wppSettingsSource = wppSettingsSource;

            Guard.ArgumentNotNull(tracerSupport, nameof(tracerSupport));
            // TracerSupport is a static on InstrumentationFactory, so each construction replaces
            // it for all WppClient instances.
            InstrumentationFactory.TracerSupport = tracerSupport;

            if (this.httpClient == null)
            {
                lock (httpClientLock)
                {
                    if (this.httpClient == null)
                    {
                        // An injected HttpClient is used as it is; clientHandler and the WebProxy
                        // setting only affect a client built here.
                        if (httpClient == null)
                        {
                            if (clientHandler == null)
                            {
                                // By default the handler neither uses a proxy nor sends the
                                // process's default credentials.
                                clientHandler = new HttpClientHandler
                                {
                                    UseProxy = false,
                                    UseDefaultCredentials = false
                                };
                            }

                            // A configured WebProxy switches the handler on to proxying, whether
                            // the handler was built here or passed in.
                            if (this.wppSettingsSource.WebProxy != null)
                            {
                                clientHandler.UseProxy = true;
                                clientHandler.Proxy = this.wppSettingsSource.WebProxy;
                            }

                            this.httpClient = new HttpClient(clientHandler);
                        }
                        else
                        {
                            this.httpClient = httpClient;
                        }
                    }
                }
            }

            // The defaults are built in this order because both caches are given the
            // JamServicesClient, and that client is given the HttpClient chosen above.
            this.jamServicesClient = jamServicesClient ?? new JamServicesClient(this.wppSettingsSource, this.httpClient);
            this.wppEntityCache = wppEntityCache ?? new WppEntityCache(this.wppSettingsSource, this.jamServicesClient);
            this.wppInvalidCloudIdCache = wppInvalidCloudIdCache ?? new WppInvalidCloudIdCache(this.wppSettingsSource, this.jamServicesClient);
        }

        /// <summary>
        /// Returns the shared token while IsValid holds; otherwise asks the token service for a new
        /// one. The fetch runs outside the lock, so callers that miss at the same moment may each
        /// fetch, and the last one stored wins.
        /// </summary>
        private async Task<WppToken> GetWppTokenInternal(IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            lock (wppTokenLock)
            {
                if (_wppToken.IsValid)
                {
                    return _wppToken;
                }
            }

            var serviceToken = await jamServicesClient.AcquireTokenAsync(authSettings, cancellationToken);

            lock (wppTokenLock)
            {
                _wppToken = serviceToken;
            }

            return serviceToken;
        }

        private async Task<WppAccessToken> GetWppAccessTokenInternal(IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            lock (wppAccessTokenLock)
            {
                if (_wppAccessToken.IsValid)
                {
                    return _wppAccessToken;
                }
            }

            // Fetched outside the lock for the same reason as the bearer token, so an await is
            // never held under a lock statement.
            var serviceToken = await jamServicesClient.AcquireAccessTokenAsync(authSettings, cancellationToken);

            lock (wppAccessTokenLock)
            {
                _wppAccessToken = serviceToken;
                // The stored ExpirationDate is reduced by ExpiryBuffer inside the lock, before any
                // other caller can read it as the cached value.
                _wppAccessToken.ExpirationDate -= WppAccessToken.ExpiryBuffer;
            }

            return serviceToken;
        }

        /// <summary>
        /// Puts back a default-constructed token, the same value the field starts with, so the next
        /// GetWppTokenInternal call asks the service for a fresh one.
        /// </summary>
        private void InvalidateWppToken()
        {
            lock (wppTokenLock)
            {
                _wppToken = new WppToken();
            }
        }

        /// <summary>
        /// Used by the cache-resolving PingAsync overload; the other overload supplies its own
        /// token and skips this lookup.
        /// </summary>
        private async Task<HttpRequestMessage> CreateAuthenticatedDeviceStatusRequestAsync(Uri wppApi, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var wppToken = await this.GetWppTokenInternal(authSettings, cancellationToken);
            return this.CreateAuthenticatedDeviceStatusRequest(wppApi, wppToken, cancellationToken);
        }

        private HttpRequestMessage CreateAuthenticatedDeviceStatusRequest(Uri wppApi, WppToken token, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage
            {
                RequestUri = wppApi,
                Method = HttpMethod.Get
            };

            request.Headers.UserAgent.ParseAdd("vjamc 1.0");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Value);
            return request;
        }

        /// <summary>
        /// Builds the POST for one attempt; ExecuteRequestAsync calls it on every pass, so a token
        /// replaced after a 401 is picked up on the retry. A null content gives a request with no
        /// body.
        /// </summary>
        private async Task<HttpRequestMessage> CreateAuthenticatedDatabridgeRequestAsync(
            Uri wppApi,
            WppContent content,
            string sessionId,
            WppRequestType? requestType,
            IWppAuthSettings authSettings,
            CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage
            {
                RequestUri = wppApi,
                Method = HttpMethod.Post,
                Content = content?.CreateHttpContent()
            };

            request.Headers.UserAgent.ParseAdd("vjamc 1.0");

            // The token is read after the content is built and just before the header is set, so
            // each pass uses whatever token is current at that moment.
            var wppToken = await GetWppTokenInternal(authSettings, cancellationToken);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", wppToken.Value);
            // The session ID travels as a trace header so the service side can correlate this
            // call.
            request.Headers.Add("x-hp-wpp-trace-id", sessionId);

            if (requestType.HasValue)
            {
                request.Headers.Add("x-hp-request-type", requestType.Value.ToString());
            }

            // Verbose tracing logs the request line and every header, but the Authorization value
            // is replaced with "[redacted]" so the bearer token never reaches the log.
            if (Tracer.IsVerboseEnabled)
            {
                Tracer.VerboseMsg($"{request.Method} {request.RequestUri} {request.Version}");

                foreach (var header in request.Headers.ToArray())
                {
                    var headerValue = string.Equals(header.Key, "Authorization", StringComparison.OrdinalIgnoreCase)
                        ? "[redacted]"
                        : string.Join(",", header.Value.ToArray());
                    Tracer.VerboseMsg($"{header.Key}: {headerValue}");
                }
            }

            return request;
        }

        /// <summary>
        /// Runs the retry loop for one databridge call. Each pass bumps Attempts, resolves the URI
        /// and builds a new request. OK, 400, 404 and 500, and 503 except for two internal codes,
        /// are returned through FromWppResponseAsync. 401, the two 503 codes and any unlisted
        /// status loop again. Example: with a three-entry retry policy and Attempts starting at 0,
        /// the passes run with Attempts 1, 2, 3 and 4; the first three are followed by a delay, and
        /// after the fourth the loop ends with a 404.
        /// </summary>
        internal async Task<HttpResponseMessage> ExecuteRequestAsync(
            Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> wppMethod,
            WppRequestData requestData,
            IWppAuthSettings authSettings,
            CancellationToken cancellationToken)
        {
            do
            {
                requestData.Attempts++;

                // Cloud IDs that earlier got a 404 with internal code AVDBD101404 are answered
                // with 404 here, without resolving a URI or sending anything.
                if (wppInvalidCloudIdCache.IsOnList(requestData.WppCloudId))
                {
                    requestData.WppStatusCode = HttpStatusCode.NotFound;
                    Tracer.WarningMsg($"et=WPP2.4.0, {requestData}");
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }

                var wppApi = await this.wppEntityCache.GetWppUriAsync(
                    "databridge",
                    requestData.WppCloudId,
                    requestData,
                    authSettings,
                    cancellationToken);

                // No databridge URI for the cloud ID ends the call with 404 at once instead of
                // retrying.
                if (wppApi == null)
                {
                    requestData.WppStatusCode = HttpStatusCode.NotFound;
                    Tracer.WarningMsg($"et=WPP2.4.1, {requestData}");
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }

                using (var request = await CreateAuthenticatedDatabridgeRequestAsync(
                    wppApi,
                    requestData.Content,
                    requestData.SessionId,
                    requestData.RequestType,
                    authSettings,
                    cancellationToken))
                {
                    try
                    {
                        var httpResponseMessage = await wppMethod(request, cancellationToken);
                        requestData.WppStatusCode = httpResponseMessage.StatusCode;
                        // The internal error code is read before the switch because the 404 and
                        // 503 branches decide on it.
                        requestData.WppInternalStatusCode = await httpResponseMessage.GetInternalErrorCodeAsync(cancellationToken);

                        Tracer.InfoMsg($"et=WPP2.0, {requestData}");
                        switch (httpResponseMessage.StatusCode)
                        {
                            case HttpStatusCode.OK:
                                return await httpResponseMessage.FromWppResponseAsync(requestData, cancellationToken);

                            // Drops the shared token and falls through to the retry, so the next
                            // pass authenticates with a newly acquired token.
                            case HttpStatusCode.Unauthorized:
                                Tracer.WarningMsg($"et=WPP2.0.9, {requestData}");
                                InvalidateWppToken();
                                break;

                            case HttpStatusCode.BadRequest:
                                return await httpResponseMessage.FromWppResponseAsync(requestData, cancellationToken);

                            case HttpStatusCode.NotFound:
                                // Only this internal code marks the cloud ID as invalid; other
                                // 404s are returned without touching the list.
                                if (requestData.WppInternalStatusCode == WppInternalErrorCode.AVDBD101404)
                                {
                                    wppInvalidCloudIdCache.AddToList(requestData.WppCloudId, authSettings, cancellationToken);
                                }

                                return await httpResponseMessage.FromWppResponseAsync(requestData, cancellationToken);

                            case HttpStatusCode.InternalServerError:
                                return await httpResponseMessage.FromWppResponseAsync(requestData, cancellationToken);

                            case HttpStatusCode.ServiceUnavailable:
                                // These two internal codes on a 503 are treated as temporary and
                                // retried; any other 503 is returned to the caller.
                                if (requestData.WppInternalStatusCode == WppInternalErrorCode.AVDBD100404)
                                {
                                    break;
                                }

                                if (requestData.WppInternalStatusCode == WppInternalErrorCode.AVDBD100503)
                                {
                                    break;
                                }

                                return await httpResponseMessage.FromWppResponseAsync(requestData, cancellationToken);

                            default:
                                break;
                        }

                        // Only a retried response gets here; it is released before the next pass.
                        httpResponseMessage.Dispose();
                    }
                    catch (OperationCanceledException)
                    {
                        requestData.WppStatusCode = HttpStatusCode.GatewayTimeout;
                        Tracer.WarningMsg($"et=WPP2.0, msg=\"task canceled.\", {requestData}");
                        throw;
                    }
                    catch (Exception exception)
                    {
                        requestData.WppStatusCode = HttpStatusCode.InternalServerError;
                        Tracer.WarningMsg($"et=WPP2.0, msg=\"task exception.\", {requestData}, ex=\"{exception}\"");
                        return new HttpResponseMessage(requestData.WppStatusCode.Value);
                    }
                }

                // The delay is skipped after the last allowed pass, which also keeps Attempts - 1
                // inside the retry policy array in RetryDelay.
                if (requestData.Attempts <= this.RetryMaxAttempts())
                {
                    await Task.Delay(RetryDelay(requestData.Attempts), cancellationToken);
                }
            } while (requestData.Attempts <= this.RetryMaxAttempts());

            // Reached only after every pass ended in a retryable status, and it is reported as
            // 404.
            requestData.WppStatusCode = HttpStatusCode.NotFound;
            Tracer.WarningMsg($"et=WPP2.5, msg=\"exhausted retries.\", {requestData}");
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// The caller's request is only read once into WppRequestData; the messages actually sent
        /// are built fresh on each attempt. A request that cannot be read returns 400, while
        /// cancellation is rethrown.
        /// </summary>
        public async Task<HttpResponseMessage> SendHttpAsync(
            string cloudId,
            HttpRequestMessage request,
            IWppAuthSettings authSettings,
            CancellationToken cancellationToken)
        {
            WppRequestData requestData;
            try
            {
                requestData = await WppRequestData.FromRequest(request, cloudId, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Tracer.WarningMsg($"et=WPP0.0, msg=\"Bad Request.\", ex={exception}");
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            Tracer.InfoMsg($"et=WPP1.0, {requestData}");

            try
            {
                // httpClient.SendAsync is passed as the send delegate; WPP3.0 is logged in the
                // finally whether the loop returns or throws.
                return await this.ExecuteRequestAsync(httpClient.SendAsync, requestData, authSettings, cancellationToken);
            }
            finally
            {
                Tracer.InfoMsg($"et=WPP3.0, {requestData}");
            }
        }

        /// <summary>
        /// Resolves the device_status_v2 URI through the entity cache with a one-attempt request
        /// data, then sends a GET carrying the shared bearer token. If no URI is found, it returns
        /// 404 without contacting the service.
        /// </summary>
        public async Task<HttpResponseMessage> PingAsync(string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var wppRequestData = new WppRequestData
            {
                WppCloudId = cloudId,
                RequestType = null,
                Attempts = 1,
                ResourceHost = null
            };

            Uri statusUri = await wppEntityCache.GetWppUriAsync(
                "device_status_v2",
                cloudId,
                wppRequestData,
                authSettings,
                cancellationToken);

            if (string.IsNullOrWhiteSpace(statusUri?.OriginalString))
            {
                Tracer.InfoMsg("et=WPP4.5.2, msg=Could not get device_status_v2 Uri for device, wppDeviceState=offline, wppCloudId=" + cloudId);
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            using (var request = await this.CreateAuthenticatedDeviceStatusRequestAsync(statusUri, authSettings, cancellationToken))
            {
                return await this.PingAsync(cloudId, request, cancellationToken);
            }
        }

        /// <summary>
        /// Sends a GET to the status URI using the given token as it is, with no cache lookup and
        /// no token refresh.
        /// </summary>
        public async Task<HttpResponseMessage> PingAsync(string cloudId, Uri statusUri, WppToken token, CancellationToken cancellationToken)
        {
            using (var request = this.CreateAuthenticatedDeviceStatusRequest(statusUri, token, cancellationToken))
            {
                return await this.PingAsync(cloudId, request, cancellationToken);
            }
        }

        /// <summary>
        /// Maps the device status reply. A success whose body parses with an online state gives
        /// 200, any other state gives 503, and both carry the body as JSON. A non-success response
        /// is handed back unchanged, for the caller to dispose. An empty body, a null parse, or any
        /// exception, cancellation included, ends in a new 500.
        /// </summary>
        private async Task<HttpResponseMessage> PingAsync(string cloudId, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                var response = await httpClient.SendAsync(request, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    var status = await response.Content.ReadAsStringAsync().WithCancellation(cancellationToken);
                    // Only the body is used from here on, so the service's response is released.
                    response.Dispose();
                    if (!String.IsNullOrEmpty(status))
                    {
                        var wppDeviceStatus = JsonConvert.DeserializeObject<WppDeviceStatus>(status);
                        if (wppDeviceStatus != null)
                        {
                            if (wppDeviceStatus.ConnectionState == WppDeviceConnectionState.Online)
                            {
                                Tracer.InfoMsg($"et=WPP4.5.2, msg=device online, wppDeviceState=online, wppDeviceLastSeen={wppDeviceStatus.LastSeenTime}, wppCloudId={cloudId}");
                                return new HttpResponseMessage()
                                {
                                    Content = new StringContent(status, Encoding.UTF8, "application/json"),
                                    StatusCode = HttpStatusCode.OK
                                };
                            }
                            else
                            {
                                Tracer.InfoMsg($"et=WPP4.5.2, msg=device offline, wppDeviceState=offline, wppDeviceLastSeen={wppDeviceStatus.LastSeenTime}, wppCloudId={cloudId}");
                                return new HttpResponseMessage()
                                {
                                    Content = new StringContent(status, Encoding.UTF8, "application/json"),
                                    StatusCode = HttpStatusCode.ServiceUnavailable
                                };
                            }
                        }
                        else
                        {
                            Tracer.WarningMsg("et=WPP4.5.2, msg=wppDeviceStatus null");
                        }
                    }
                    else
                    {
                        Tracer.WarningMsg("et=WPP4.5.2, msg=stringContent null");
                    }
                }
                else
                {
                    Tracer.InfoMsg($"et=WPP4.5.2, msg=device error pinging status={response.StatusCode}, wppCloudId={cloudId}");
                    return response;
                }
            }
            catch (Exception exception)
            {
                Tracer.WarningMsg(
                    $"et=WPP4.5.2, Exception getting device status wppCloudId={cloudId}, msg={exception.Message}, url={request?.RequestUri?.PathAndQuery ?? "null"}");
            }
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Returns the resolved URI text, or an empty string when the cache finds none, so callers
        /// test for emptiness rather than null.
        /// </summary>
        public async Task<string> GetEntityUri(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var wppRequestData = new WppRequestData
            {
                WppCloudId = cloudId,
                RequestType = null,
                Attempts = 1,
                ResourceHost = null
            };

            Uri wppApi = await wppEntityCache.GetWppUriAsync(
                entityType,
                cloudId,
                wppRequestData,
                authSettings,
                cancellationToken);

            if (string.IsNullOrWhiteSpace(wppApi?.OriginalString))
            {
                Tracer.WarningMsg("et=WPP4.5.2, msg=GetEntityUri() uri was null, entityType=" + entityType + ", wppCloudId=" + cloudId);
                return string.Empty;
            }

            return wppApi.OriginalString;
        }

        /// <summary>
        /// Same lookup as GetEntityUri, but the cache's full EntityUriResponse is returned as it
        /// is.
        /// </summary>
        public async Task<EntityUriResponse> GetEntityUriResponse(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var wppRequestData = new WppRequestData
            {
                WppCloudId = cloudId,
                RequestType = null,
                Attempts = 1,
                ResourceHost = null
            };

            return await wppEntityCache.GetWppUriResponseAsync(
                entityType,
                cloudId,
                wppRequestData,
                authSettings,
                cancellationToken);
        }

        /// <summary>
        /// Exposes the shared cached bearer token as a string; a null from the token service turns
        /// into an empty string.
        /// </summary>
        public async Task<string> GetWppToken(IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var wppToken = await GetWppTokenInternal(authSettings, cancellationToken);
            if (wppToken == null)
            {
                Tracer.WarningMsg("et=WPP4.5.2, msg=GetWppToken() token was null unexpectedly");
                return string.Empty;
            }

            return wppToken.Value;
        }

        /// <summary>
        /// Same pattern for the access token, returning its AccessToken value or an empty string.
        /// </summary>
        public async Task<string> GetWppAccessToken(IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            var wppAccessToken = await GetWppAccessTokenInternal(authSettings, cancellationToken);
            if (wppAccessToken == null)
            {
                Tracer.WarningMsg("et=WPP4.5.2, msg=GetWppAccessToken() token was null unexpectedly");
                return string.Empty;
            }

            return wppAccessToken.AccessToken;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the HttpClient even when it was injected, which ends its use by the
        /// JamServicesClient and caches built on it.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            httpClient?.Dispose();
        }

        /// <summary>
        /// With no retry policy, every wait is the fixed WppRetryDelay; otherwise the policy holds
        /// seconds indexed from the first attempt, e.g. policy {1, 5, 15} waits 5 s after attempt
        /// 2.
        /// </summary>
        private TimeSpan RetryDelay(int? attempts)
        {
            if (wppSettingsSource.WppRetryPolicy == null)
            {
                return wppSettingsSource.WppRetryDelay;
            }

            return TimeSpan.FromSeconds(wppSettingsSource.WppRetryPolicy[attempts.Value - 1]);
        }

        /// <summary>
        /// A retry policy's length overrides WppRetries, so the same array sets both how many
        /// passes run and how long each wait lasts.
        /// </summary>
        private int RetryMaxAttempts()
        {
            if (wppSettingsSource.WppRetryPolicy == null)
            {
                return wppSettingsSource.WppRetries;
            }

            return wppSettingsSource.WppRetryPolicy.Length;
        }
    }
}
