/*
 * Turns a response whose body carries a raw HTTP message into a regular HttpResponseMessage, and
 * pulls an error code out of failed responses. FromWppResponseAsync stores the outer and inner
 * status codes on the request data and splits the payload at the first blank line into header
 * bytes and body bytes. It then passes the header bytes to GetHeaders, which sends each "Key:
 * value" line to the response or content header collection. GetStatusCode finds the inner status
 * line, and ParseLocationHeaderValue turns Location values into URIs. Most parse problems are
 * written to the shared tracer instead of being thrown, while cancellation is rethrown.
 */
namespace IXVEVO.JamServices.Libraries.Wpp
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    /// <summary>
    /// Extension for HTTP Response Message
    /// </summary>
    internal static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// The tracer.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(HttpResponseMessageExtensions));

        /// <summary>
        /// Get internal error core from response content
        /// </summary>
        /// <param name="wppResponse">WPP response object</param>
        /// <param name="cancelToken">Cancel token</param>
        /// <returns>Internal error code if found; otherwise, null</returns>
        public static async Task<WppInternalErrorCode?> GetInternalErrorCodeAsync(this HttpResponseMessage wppResponse, CancellationToken cancelToken)
        {
            // Only failed responses that have a body are inspected; successful or bodiless
            // responses fall through to null.
            if (wppResponse.IsSuccessStatusCode == false && wppResponse.Content != null)
            {
                // The read sits outside the try, so cancellation through WithCancellation and read
                // failures reach the caller instead of becoming null.
                string content = await wppResponse.Content.ReadAsStringAsync().WithCancellation(cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                if (string.IsNullOrWhiteSpace(content) == false)
                {
                    // Any exception from deserializing or from the list check, such as malformed
                    // JSON or a missing error list, is swallowed, so the method returns null
                    // instead of failing.
                    try
                    {
                        WppErrorList errorList = JsonConvert.DeserializeObject<WppErrorList>(content);
                        if (errorList != null && errorList.WppErrors.Count > 0)
                        {
                            // Only the first error's code is reported; later entries in the list
                            // are ignored.
                            return errorList.WppErrors[0].Code;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Convert WPP Response to HTTP Response.
        /// </summary>
        /// <param name="wppResponse">WPP response.</param>
        /// <param name="requestData">WPP request data</param>
        /// <param name="cancelToken">Cancel token</param>
        /// <returns>HTTP Response</returns>
        public static async Task<HttpResponseMessage> FromWppResponseAsync(this HttpResponseMessage wppResponse, WppRequestData requestData, CancellationToken cancelToken)
        {
            // The outer status is recorded before any branch, so the request data holds it even
            // when the body is not unwrapped.
            requestData.WppStatusCode = wppResponse.StatusCode;
            if (wppResponse.IsSuccessStatusCode && wppResponse.Content != null)
            {
                byte[] headers = null;
                byte[] content = null;
                ByteArrayContent byteArrayContent = null;
                try
                {
                    byte[] byteResult = await wppResponse.Content.ReadAsByteArrayAsync().WithCancellation(cancelToken).ConfigureAwait(continueOnCapturedContext: false);
                    if (byteResult != null)
                    {
                        // convert byte array to text for debugging purpose
                        if (Tracer.IsVerboseEnabled)
                        {
                            Tracer.VerboseMsg(Encoding.UTF8.GetString(byteResult, 0, byteResult.Length));
                        }

                        // Get status code
                        requestData.DeviceStatusCode = GetStatusCode(byteResult);

                        // Scans for the first blank line that ends the headers. Example: "HTTP/1.1
                        // 200 OK\r\n\r\nabc" is 22 bytes and matches at index 15. count becomes
                        // 19, so headers hold bytes 0 to 18 including the separator, and content
                        // holds the 3 bytes "abc".
                        for (int count = 0; count < byteResult.Length; count++)
                        {
                            // Check for "\r\n\r\n" first. Maybe there are additional headers after "\r\n\r\n"
                            if (count < byteResult.Length - 4
                                && byteResult[count] == 13
                                && byteResult[count + 1] == 10
                                && byteResult[count + 2] == 13
                                && byteResult[count + 3] == 10)
                            {
                                // Moving count past the separator keeps the blank line in the
                                // header slice and starts the body right after it.
                                count = count + 4;
                                int content_length = byteResult.Length - count;
                                headers = new byte[count];
                                Array.Copy(byteResult, 0, headers, 0, count);
                                content = new byte[content_length];
                                Array.Copy(byteResult, count, content, 0, content_length);
                                break;
                            }
                            else if (count < byteResult.Length - 2
                                && byteResult[count] == 10
                                && byteResult[count + 1] == 10)
                            {
                                // Bare LF line endings get the same split with a two-byte
                                // separator.
                                count = count + 2;
                                int content_length = byteResult.Length - count;
                                headers = new byte[count];
                                Array.Copy(byteResult, 0, headers, 0, count);
                                content = new byte[content_length];
                                Array.Copy(byteResult, count, content, 0, content_length);
                                break;
                            }
                        }

                        // The last group
                        if (content == null)
                        {
                            // When no separator is found, the whole payload is treated as headers
                            // and the body is empty.
                            headers = byteResult;
                            byteArrayContent = new ByteArrayContent(new byte[0]);
                        }
                        else
                        {
                            byteArrayContent = new ByteArrayContent(content);
                        }
                    }
                    else
                    {
                        // A null byte array still gives an empty body; headers stay null, so
                        // GetHeaders adds nothing.
                        byteArrayContent = new ByteArrayContent(new byte[0]);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown instead of being turned into an empty response.
                    throw;
                }
                catch (Exception e)
                {
                    Tracer.DebugMsg($"Exception parsing content, e={e}");
                    // Other failures give an empty body, and headers keep whatever was assigned
                    // before the failure.
                    byteArrayContent = new ByteArrayContent(new byte[0]);
                }

                // If an exception struck before GetStatusCode's result was stored,
                // DeviceStatusCode keeps its earlier value, and 500 applies when that value is
                // null.
                HttpResponseMessage httpResponse = new HttpResponseMessage() { StatusCode = requestData.DeviceStatusCode ?? HttpStatusCode.InternalServerError, Content = byteArrayContent };

                // Parse headers
                GetHeaders(headers, httpResponse.Headers, httpResponse.Content.Headers);

                return httpResponse;
            }

            // Failed or bodiless outer responses keep only their own status code; no headers or
            // body are copied.
            return new HttpResponseMessage(wppResponse.StatusCode);
        }

        /// <summary>
        /// Get Status Code From Byte Array
        /// </summary>
        /// <param name="content">Byte Array</param>
        /// <returns>HttpStatusCode</returns>
        public static HttpStatusCode GetStatusCode(byte[] content)
        {
            // Stays 500 when content is null or when no line yields a defined status code.
            HttpStatusCode statusCode = HttpStatusCode.InternalServerError;

            if (content != null)
            {
                // The whole payload is decoded, body included, so the first matching line anywhere
                // in it wins.
                string headerString = Encoding.UTF8.GetString(content, 0, content.Length);
                // A space and reason text must follow the three digits. "HTTP/1.1 404 Not Found"
                // gives 404, but a bare "HTTP/1.1 404" does not match.
                Regex statusRegex = new Regex(@"^HTTP/\d{1}\.\d{1} (?<status>\d{3}) .*$", RegexOptions.IgnoreCase);

                // Removing CR before splitting on LF handles both CRLF and bare LF line endings.
                foreach (string header in headerString.Replace("\r", "").Split('\n'))
                {
                    int statusCodeNumber;
                    if (statusRegex.IsMatch(header))
                    {
                        if (int.TryParse(statusRegex.Matches(header)[0].Groups["status"].Value, out statusCodeNumber))
                        {
                            // Codes missing from HttpStatusCode, such as 299, are skipped, and
                            // scanning continues with later lines.
                            if (Enum.IsDefined(typeof(HttpStatusCode), statusCodeNumber))
                            {
                                statusCode = (HttpStatusCode)statusCodeNumber;
                                break;
                            }
                        }
                    }
                }
            }

            return statusCode;
        }

        /// <summary>
        /// Get HTTP Headers From Byte Array
        /// </summary>
        /// <param name="headerByteArray">Header Byte Array</param>
        /// <param name="responseHeaders">Response Header Collection</param>
        /// <param name="contentHeaders">Content Header Collection</param>
        public static void GetHeaders(byte[] headerByteArray, HttpResponseHeaders responseHeaders, HttpContentHeaders contentHeaders)
        {
            // Nothing is added when any argument is null, for example when FromWppResponseAsync
            // had no header bytes.
            if (headerByteArray != null && contentHeaders != null && responseHeaders != null)
            {
                var headerString = Encoding.UTF8.GetString(headerByteArray, 0, headerByteArray.Length);
                // The lazy key stops at the first ": ", so "X-Id: a: b" gives key "X-Id" and value
                // "a: b". The status line and the blank separator contain no ": " and are skipped.
                Regex headerRegex = new Regex(@"^(?<headerKey>.*?): (?<headerValue>.*)$", RegexOptions.IgnoreCase);

                foreach (string header in headerString.Replace("\r", "").Split('\n'))
                {
                    if (headerRegex.IsMatch(header))
                    {
                        var matches = headerRegex.Matches(header);
                        var headerKey = matches[0].Groups["headerKey"].Value;
                        var headerValue = matches[0].Groups["headerValue"].Value;
                        // Header names are matched in any casing.
                        switch (headerKey.ToLowerInvariant())
                        {
                            case "content-length":
                                // this header is already set by .Net
                                break;
                            // These are content headers, which HttpResponseHeaders.Add rejects, so
                            // they go to the content header collection instead.
                            case "allow":
                            case "content-disposition":
                            case "content-encoding":
                            case "content-language":
                            case "content-location":
                            case "content-md5":
                            case "content-range":
                            case "content-type":
                            case "expires":
                            case "last-modified":
                                try
                                {
                                    contentHeaders.Add(headerKey, headerValue);
                                }
                                catch (Exception)
                                {
                                    Tracer.WarningMsg($"et=WPP2.0.1, msg=\"Error parsing header\", headerKey={headerKey}, headerValue={headerValue}");
                                }

                                break;
                            case "date":
                                try
                                {
                                    // Rewrites values of the form "<date> GMT+hh:mm" (spaces
                                    // allowed before the +) into the date text followed by "
                                    // +hh:mm", dropping GMT so the value can be parsed. Other
                                    // values pass through unchanged.
                                    Regex fixDateTimeExpression = new Regex(@"^(?<date>.*)GMT[ ]*\+(?<offset>\d{2}:\d{2})$", RegexOptions.IgnoreCase);
                                    if (fixDateTimeExpression.IsMatch(headerValue))
                                    {
                                        var timeMatches = fixDateTimeExpression.Matches(headerValue);
                                        headerValue = timeMatches[0].Groups["date"].Value + " +" + timeMatches[0].Groups["offset"].Value;
                                    }

                                    responseHeaders.Add(headerKey, headerValue);
                                }
                                catch (Exception)
                                {
                                    Tracer.WarningMsg($"et=WPP2.0.1, msg=\"Error parsing header\", headerKey={headerKey}, headerValue={headerValue}");
                                }

                                break;
                            case "etag":
                                try
                                {
                                    // EntityTagHeaderValue needs a quoted tag, so an unquoted
                                    // value such as abc is wrapped as "abc" in quotes.
                                    if (headerValue.StartsWith("\"") && headerValue.EndsWith("\""))
                                    {
                                        responseHeaders.ETag = new EntityTagHeaderValue(headerValue);
                                    }
                                    else
                                    {
                                        responseHeaders.ETag = new EntityTagHeaderValue("\"" + headerValue + "\"");
                                    }
                                }
                                catch (Exception e)
                                {
                                    Tracer.WarningMsg($"et=WPP2.0.1, msg=\"Error parsing header\", headerKey={headerKey}, headerValue={headerValue}, e={e}");
                                }

                                break;
                            case "location":
                                // A value that cannot be parsed sets Location to null, which also
                                // clears any value set earlier.
                                responseHeaders.Location = ParseLocationHeaderValue(headerValue);
                                break;
                            default:
                                try
                                {
                                    // Any other header is added as a response header. Values the
                                    // collection rejects are logged and dropped, so one bad header
                                    // does not stop the rest.
                                    responseHeaders.Add(headerKey, headerValue);
                                }
                                catch (Exception)
                                {
                                    Tracer.WarningMsg($"et=WPP2.0.1, msg=\"Error parsing response header information.\", headerKey={headerKey}, headerValue={headerValue}");
                                }

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries a relative URI first, then relative-or-absolute, and returns null when neither
        /// succeeds.
        /// </summary>
        private static Uri ParseLocationHeaderValue(string headerValue)
        {
            Uri locationUri = null;
            try
            {
                // first try relative
                locationUri = new Uri(headerValue, UriKind.Relative);
            }
            catch (Exception e)
            {
                // if try fails because it looks like an absolute we will try as an absolute but only if
                // the error is UriFormatException for some other reason we will report it
                if (!string.Equals(e.GetType().Name, "UriFormatException"))
                {
                    // Failures other than UriFormatException are logged and return null without a
                    // second attempt.
                    Tracer.WarningMsg($"et=WPP2.0.1, msg=\"Error parsing header\", headerKey=Location, headerValue={headerValue}, msg={e.Message}");
                    return null;
                }

                try
                {
                    // An absolute string with a scheme fails as relative with UriFormatException
                    // and succeeds here as an absolute URI.
                    locationUri = new Uri(headerValue, UriKind.RelativeOrAbsolute);
                }
                catch (Exception e1)
                {
                    // locationUri stays null after this logged failure.
                    Tracer.WarningMsg($"et=WPP2.0.1, msg=\"Error parsing header\", headerKey=Location, headerValue={headerValue}, msg={e1.Message}");
                }
            }

            return locationUri;
        }
    }
}
