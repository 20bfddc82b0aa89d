/*
 * Sends HTTP requests to a service whose base address comes from the settings source, and turns
 * the replies into typed results, status records or tokens. Each request resolves a sub-path
 * against that base URI, which is read from the settings on every call, and attaches the caller's
 * Authorization header when one is supplied. PostJsonAsync and the private SendAsync are the only
 * two senders. GetAsync and DeleteAsync wrap SendAsync, and the entity, cloud-id and token methods
 * build fixed sub-paths on top of these wrappers. Every catch of OperationCanceledException
 * rethrows it, while most other exceptions are traced and turned into a default value, a Failed
 * status or a 500 response, so callers mostly see failure as data.
 */
namespace IXVEVO.JamServices.Libraries.Wpp
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    internal class JamServicesClient : IJamServicesClient
    {
        /// <summary>
        /// Supplied by the caller. This class only sends through it and never disposes it.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly IWppSettingsSource wppSettingsSource;
        /// <summary>
        /// Static, so every instance of this class logs through the same tracer, created once for
        /// the type.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(JamServicesClient));

        public JamServicesClient(IWppSettingsSource wppSettingsSource, HttpClient httpClient)
            : this(wppSettingsSource, httpClient, null)
        {
        }

        /// <summary>
        /// A non-null tracerSupport overwrites a static setting on InstrumentationFactory, so the
        /// change is process-wide rather than limited to this instance. Passing null leaves the
        /// current setting untouched.
        /// </summary>
        internal JamServicesClient(IWppSettingsSource wppSettingsSource, HttpClient httpClient, ITracerSupport tracerSupport)
        {
            this.wppSettingsSource = wppSettingsSource;
            this.httpClient = httpClient;
            if (tracerSupport != null)
            {
                InstrumentationFactory.TracerSupport = tracerSupport;
            }
        }

        public async Task<HttpResponseMessage> PostJsonAsync<T>(
            string subPath,
            T content,
            IWppAuthSettings authSettings,
            CancellationToken cancellationToken)
        {
            try
            {
                // A null or malformed configured address makes this constructor throw; the general
                // catch below turns that into a 500 response.
                Uri jamServicesUri = new Uri(this.wppSettingsSource.JamServicesUri);
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(jamServicesUri, subPath));

                // Whatever is passed is serialized as JSON; for example, the token methods pass
                // "", which is sent as a two-character JSON string literal.
                string serializedContent = JsonConvert.SerializeObject(content);
                request.Content = new StringContent(serializedContent, Encoding.UTF8, "application/json");

                // Without settings or a header value, the request goes out with no Authorization
                // header at all.
                if (authSettings != null && authSettings.HeaderValue != null)
                {
                    request.Headers.Authorization = authSettings.HeaderValue;
                }

                return await this.httpClient.SendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so HttpClient
                // timeouts also surface here as exceptions rather than as 500 responses.
                throw;
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("PostJsonAsync caught unexpected exception", ex);
                // By status code alone, a caller cannot tell this locally created 500 from one the
                // server returned.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }

        public async Task<T> GetAsync<T>(string subPath, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage response = await this.SendAsync(authSettings, cancellationToken, subPath, HttpMethod.Get)
                    .ConfigureAwait(continueOnCapturedContext: false);

                // A non-success status skips reading the body and falls through to the default
                // return below.
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync()
                        .WithCancellation(cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false);

                    // A body of "null" deserializes to null for reference types, which looks the
                    // same as a failed request to the caller.
                    return JsonConvert.DeserializeObject<T>(content);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("GetAsync caught unexpected exception", ex);
            }

            // Reached on a non-success status or after a logged exception, giving null for
            // reference types and zero-like values for value types.
            return default(T);
        }
        public async Task<HttpResponseMessage> DeleteAsync(string subPath, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage response = await this.SendAsync(authSettings, cancellationToken, subPath, HttpMethod.Delete)
                    .ConfigureAwait(continueOnCapturedContext: false);
                // Any non-null response, including error statuses, is returned unchanged, so
                // callers must check the status themselves.
                if (response != null)
                {
                    return response;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("DeleteAsync caught unexpected exception", ex);
            }

            // Reached only after a logged non-cancellation exception or a null response.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

        public async Task<Uri> GetEntityUriAsync(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            // cloudId and entityType are inserted verbatim, so they must already be valid in a URI
            // path and query, e.g. "abc" and "Device" give
            // "/InternalAPI/v2/WppEntities/abc?type=Device".
            string subPath = "/InternalAPI/v2/WppEntities/" + cloudId + "?type=" + entityType;
            var entities = await this.GetAsync<List<WppEntity>>(subPath, authSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // Null here covers a failed request, a caught exception and a body of "null". An empty
            // list skips the warning and still returns null.
            if (entities != null)
            {
                return entities.FirstOrDefault()?.EntityUri;
            }

            tracer.WarningMsg("Cannot get entity, entityType=" + entityType + ", wppCloudId=" + cloudId);

            return null;
        }

        public async Task<EntityUriResponse> GetEntityUriResponseAsync(string entityType, string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            string subPath = "/InternalAPI/v2/WppEntities/" + cloudId + "?type=" + entityType;

            // Starting as Failed means any path that does not set a status reports failure.
            EntityUriResponse entityUriResponse = new EntityUriResponse() { Status = EntityUriResponseStatus.Failed };
            try
            {
                HttpResponseMessage response = await this.SendAsync(authSettings, cancellationToken, subPath, HttpMethod.Get)
                    .ConfigureAwait(continueOnCapturedContext: false);
                if (response.IsSuccessStatusCode)
                {
                    // An empty list means no such entity and is NotFound; a null list throws and
                    // is reported as Failed by the catch.
                    var entities = JsonConvert.DeserializeObject<List<WppEntity>>(
                        await response.Content.ReadAsStringAsync()
                            .WithCancellation(cancellationToken)
                            .ConfigureAwait(continueOnCapturedContext: false));
                    // For example, a body of "[]" gives NotFound with a null EntityUri, while a
                    // one-element list gives Found with that element's URI.
                    entityUriResponse.Status = entities.Count > 0 ? EntityUriResponseStatus.Found : EntityUriResponseStatus.NotFound;
                    entityUriResponse.EntityUri = entities.FirstOrDefault()?.EntityUri;
                    return entityUriResponse;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 is reported as NotFound rather than Failed, matching the empty-list
                    // case above.
                    entityUriResponse.Status = EntityUriResponseStatus.NotFound;
                    return entityUriResponse;
                }
                else
                {
                    entityUriResponse.Status = EntityUriResponseStatus.Failed;
                    // The message is set here and the method falls through to the common return at
                    // the end.
                    entityUriResponse.Message = string.Format(
                        "JAM Service HTTP request failed with status {0} and reason {1}",
                        response.StatusCode,
                        response.ReasonPhrase);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                entityUriResponse.Status = EntityUriResponseStatus.Failed;
                // GetBaseException reports the innermost exception's type and message, rather than
                // those of any wrapper.
                entityUriResponse.Message = $"When retrieving entity {entityType} for cloudId {cloudId}, caught exception {ex.GetBaseException().GetType().Name} with message '{ex.GetBaseException().Message}'";
                tracer.ErrorMsg("GetEntityUriResponseAsync caught unexpected exception", ex);
            }

            return entityUriResponse;
        }

        public async Task InActivateCloudIdAsync(string cloudId, IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            string subPath = "/InternalAPI/v2/CloudId/" + cloudId;
            // DeleteAsync returns either a response or a synthesized 500, never null, so
            // IsSuccessStatusCode can be read directly. A failure here is only logged and is not
            // thrown.
            HttpResponseMessage response = await this.DeleteAsync(subPath, authSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (response.IsSuccessStatusCode)
            {
                tracer.InfoMsg(string.Format("et=WPP2.5.0, mgs=\"Deleted invalid CloudId\", wppCloudId={0}, statusCode={1}", cloudId, response.StatusCode));
            }
            else
            {
                tracer.WarningMsg(string.Format("et=WPP2.5.1, msg=\"Could not delete invalid CloudId\", wppCloudId={0}, statusCode={1}", cloudId, response.StatusCode));
            }
        }

        public async Task<WppToken> AcquireTokenAsync(IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            // This empty token is returned on a non-success status or an empty body. A body of
            // "null", however, replaces it with null, so callers may receive either.
            WppToken token = new WppToken();

            tracer.InfoMsg("Updating WppToken");

            // PostJsonAsync turns non-cancellation exceptions into a 500, so those cases land in
            // the status-error branch below.
            var response = await this.PostJsonAsync(
                "/InternalAPI/v2/WppTokens",
                "",
                authSettings,
                cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (response.IsSuccessStatusCode)
            {
                // Unlike the request itself, this read and the deserialization are not inside a
                // try, so their exceptions reach the caller.
                var tokenContent = await response.Content.ReadAsStringAsync()
                    .WithCancellation(cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                if (!string.IsNullOrEmpty(tokenContent))
                {
                    token = JsonConvert.DeserializeObject<WppToken>(tokenContent);
                    if (token != null)
                    {
                        tracer.InfoMsg(string.Format("Setting token, tokenExpiration={0}", token.ExpirationDate));
                    }
                    else
                    {
                        tracer.WarningMsg("Cannot deserialize WppToken, tokenContent=" + tokenContent);
                    }
                }
                else
                {
                    tracer.WarningMsg(string.Format("Empty WppToken contents, wppServiceStatus={0}, tokenContent=(null)", response.StatusCode));
                }
            }
            else
            {
                tracer.WarningMsg(string.Format("Status error getting WppToken, wppServiceStatus={0}", response.StatusCode));
            }

            return token;
        }

        public async Task<WppAccessToken> AcquireAccessTokenAsync(IWppAuthSettings authSettings, CancellationToken cancellationToken)
        {
            // Follows the same steps as AcquireTokenAsync but uses the access-token endpoint and
            // type. Its log messages still use the WppToken wording.
            WppAccessToken token = new WppAccessToken();
            tracer.InfoMsg("Updating WppAccessToken");
            var response = await this.PostJsonAsync(
                          "/InternalAPI/v2/WppAccessToken",
                          "",
                          authSettings,
                          cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (response.IsSuccessStatusCode)
            {
                var tokenContent = await response.Content.ReadAsStringAsync()
                    .WithCancellation(cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                if (!string.IsNullOrEmpty(tokenContent))
                {
                    token = JsonConvert.DeserializeObject<WppAccessToken>(tokenContent);
                    if (token != null)
                    {
                        tracer.InfoMsg(string.Format("Setting token, tokenExpiration={0}", token.ExpirationDate));
                    }
                    else
                    {
                        tracer.WarningMsg("Cannot deserialize WppToken, tokenContent=" + tokenContent);
                    }
                }
                else
                {
                    tracer.WarningMsg(string.Format("Empty WppToken contents, wppServiceStatus={0}, tokenContent=(null)", response.StatusCode));
                }
            }
            else
            {
                tracer.WarningMsg(string.Format("Status error getting WppToken, wppServiceStatus={0}", response.StatusCode));
            }

            return token;
        }

        /// <summary>
        /// The entityUri parameter is a sub-path resolved against the configured base, the same way
        /// as in PostJsonAsync. This method has no try, so exceptions propagate to the calling
        /// method's catch blocks.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(IWppAuthSettings authSettings, CancellationToken cancellationToken, string entityUri, HttpMethod method)
        {
            Uri jamServicesUri = new Uri(this.wppSettingsSource.JamServicesUri);
            HttpRequestMessage request = new HttpRequestMessage(method, new Uri(jamServicesUri, entityUri));
            if (authSettings?.HeaderValue != null)
            {
                request.Headers.Authorization = authSettings.HeaderValue;
            }

            return await this.httpClient.SendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
