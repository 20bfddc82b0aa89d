/*
 * Unit tests of the library's helpers that need no relay: parsing a device's raw response, reading
 * relay error codes, tracer level filtering, token validity and WithCancellation. The static
 * constructor sets the process-wide tracer support only if none is set yet. It uses level OFF, so
 * these tests write no trace lines and leave any tracer another fixture set in place.
 */
using System.Net;
using System.Text;
using Xunit;

namespace IXVEVO.JamServices.Libraries.Wpp.Tests;

public class RuleTests
{
    static RuleTests() => InstrumentationFactory.TracerSupport ??= new RecordingTracer(TracerLevel.OFF);

    /// <summary>
    /// Wraps a raw device response as the body of a 200 relay answer and parses it with an empty
    /// WppRequestData.
    /// </summary>
    private static Task<HttpResponseMessage> FromDevice(string rawResponse) =>
        new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Encoding.UTF8.GetBytes(rawResponse)) }
            .FromWppResponseAsync(new WppRequestData(), default);

    [Fact]
    public async Task FromWppResponseAsync_ParsesABareLfResponseAndItsHeaders()
    {
        // Lines end in bare "\n", and the Date value carries an offset that must survive parsing.
        using var response = await FromDevice(
            "HTTP/1.1 201 Created\nContent-Type: text/plain\nDate: Mon, 01 Jan 2001 00:00:00 GMT+02:00\nETag: abc\nLocation: /jobs/7\n\nbody");

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("text/plain", response.Content.Headers.ContentType!.MediaType);
        Assert.Equal(new DateTimeOffset(2001, 1, 1, 0, 0, 0, TimeSpan.FromHours(2)), response.Headers.Date);
        // A bare ETag value is expected back in quotes.
        Assert.Equal("\"abc\"", response.Headers.ETag!.Tag);
        Assert.Equal(new Uri("/jobs/7", UriKind.Relative), response.Headers.Location);
        Assert.Equal("body", await response.Content.ReadAsStringAsync());

        // A lowercase header name must still land in the content headers.
        using var lowercase = await FromDevice("HTTP/1.1 200 OK\ncontent-type: text/plain\n\n");
        Assert.Equal("text/plain", lowercase.Content.Headers.ContentType!.MediaType);
    }

    [Fact]
    public async Task FromWppResponseAsync_WithoutSeparator_IsAllHeadersAndNoBody()
    {
        // Without a blank line, everything after the status line is taken as headers and the body
        // is empty.
        using var response = await FromDevice("HTTP/1.1 204 No Content\r\nX-Job: 7");

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal("7", response.Headers.GetValues("X-Job").Single());
        Assert.Empty(await response.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task GetInternalErrorCodeAsync_ReadsTheFirstCodeAndMapsAnUnknownOneToUnknown()
    {
        static Task<WppInternalErrorCode?> Code(string body) =>
            new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent(body) }.GetInternalErrorCodeAsync(default);

        // Of two codes, only the first is returned.
        Assert.Equal(WppInternalErrorCode.AVDBD101404, await Code("{\"wppErrors\":[{\"code\":\"AVDBD101404\"},{\"code\":\"AVDBD100503\"}]}"));
        Assert.Equal(WppInternalErrorCode.Unknown, await Code("{\"wppErrors\":[{\"code\":\"AVDBD999999\"}]}"));
        // A body that is not JSON gives null rather than an exception.
        Assert.Null(await Code("not json"));
    }

    [Fact]
    public void Tracer_WritesWhatItsLevelLetsThroughWithLevelHostAndType()
    {
        // Each line is level, host name, tracer name and message, in that order.
        string[] written = ["VERBOSE host Relay: v", "DEBUG host Relay: d", "INFO host Relay: i", "WARN host Relay: w", "ERROR host Relay: e"];
        foreach (var (level, count) in new[] { (TracerLevel.OFF, 0), (TracerLevel.FATAL, 0), (TracerLevel.ERROR, 1), (TracerLevel.WARN, 2),
                     (TracerLevel.INFO, 3), (TracerLevel.DEBUG, 4), (TracerLevel.VERBOSE, 5), (TracerLevel.ALL, 5) })
        {
            var support = new RecordingTracer(level);
            var tracer = new Tracer("Relay", support);
            tracer.VerboseMsg("v");
            tracer.DebugMsg("d");
            tracer.InfoMsg("i");
            tracer.WarningMsg("w");
            tracer.ErrorMsg("e");

            // The expected lines are the last count entries; e.g. WARN with count 2 gives
            // written[3..], the WARN and ERROR lines. FATAL and OFF both give 0 because no fatal
            // message is written.
            Assert.Equal(written[(5 - count)..], support.Lines);
        }
    }

    [Fact]
    public void Tokens_AreInvalidWhenEmptyOrExpired()
    {
        Assert.False(new WppToken().IsValid);
        // Expiry is compared with DateTime.Now, so a local time one second past is already
        // invalid.
        Assert.False(new WppToken { Value = "t", ExpirationDate = DateTime.Now.AddSeconds(-1) }.IsValid);
        Assert.True(new WppToken { Value = "t", ExpirationDate = DateTime.Now.AddMinutes(1) }.IsValid);
        Assert.False(new WppAccessToken().IsValid);
        Assert.False(new WppAccessToken("t", DateTime.Now.AddSeconds(-1)).IsValid);
    }

    [Fact]
    public async Task WithCancellation_PassesTheResultOrStopsWaitingWhenCancelled()
    {
        // The source cancels itself after 50 ms. Otherwise the never-completed
        // TaskCompletionSource task would be awaited forever.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(50));

        Assert.Equal(3, await Task.FromResult(3).WithCancellation(default));
        await Assert.ThrowsAsync<OperationCanceledException>(() => new TaskCompletionSource<int>().Task.WithCancellation(cancel.Token));
    }
}
