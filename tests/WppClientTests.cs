using System.Net;
using Xunit;

namespace IXVEVO.JamServices.Libraries.Wpp.Tests;

[Collection("relay")]
public class WppClientTests(StandInFixture relay)
{
    /// <summary>
    /// The device echoes method, path with query, and body, so this request comes back as "POST
    /// /cdm/status?x=1\nhello".
    /// </summary>
    private static HttpRequestMessage DeviceRequest() =>
        new(HttpMethod.Post, "http://localhost/cdm/status?x=1") { Content = new StringContent("hello") };

    [Fact]
    public async Task SendHttpAsync_RelaysTheRequestAndReturnsTheDeviceResponse()
    {
        using var response = await relay.Client.SendHttpAsync("printer-1", DeviceRequest(), relay.Auth, default);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("text/plain", response.Content.Headers.ContentType!.MediaType);
        // No host appears, because WppContent writes only the path and query into the request
        // line.
        Assert.Equal("POST /cdm/status?x=1\nhello", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PingAsync_ByCloudId_OnlineIs200AndOfflineIs503()
    {
        using var online = await relay.Client.PingAsync("printer-1", relay.Auth, default);
        using var offline = await relay.Client.PingAsync("printer-2", relay.Auth, default);

        Assert.Equal(HttpStatusCode.OK, online.StatusCode);
        Assert.Contains("\"online\"", await online.Content.ReadAsStringAsync());
        // An offline device gives 503 on the status endpoint, while on the relay path the same
        // device ends in NotFound.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, offline.StatusCode);
    }

    [Fact]
    public async Task PingAsync_WithStatusAddressAndToken_UsesThatToken()
    {
        // The status address is given directly, so no entity lookup is made for this call.
        var statusUri = new Uri(relay.BaseAddress + "/device_status_v2/printer-1");
        var token = new WppToken { Value = await relay.Client.GetWppToken(relay.Auth, default), ExpirationDate = DateTime.Now.AddMinutes(1) };

        using var response = await relay.Client.PingAsync("printer-1", statusUri, token, default);
        // A token the relay never issued is expected to come back as a 401 response, not an
        // exception.
        using var refused = await relay.Client.PingAsync("printer-1", statusUri, new WppToken { Value = "not issued" }, default);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task GetEntityUri_ReturnsTheEndpoint()
    {
        Assert.Equal(relay.BaseAddress + "/databridge/printer-1", await relay.Client.GetEntityUri("databridge", "printer-1", relay.Auth, default));
    }

    [Fact]
    public async Task GetEntityUriResponse_TellsFoundFromNotFound()
    {
        var found = await relay.Client.GetEntityUriResponse("device_status_v2", "printer-1", relay.Auth, default);
        var missing = await relay.Client.GetEntityUriResponse("scanner", "printer-1", relay.Auth, default);

        Assert.Equal(EntityUriResponseStatus.Found, found.Status);
        Assert.Equal(new Uri(relay.BaseAddress + "/device_status_v2/printer-1"), found.EntityUri);
        Assert.Equal(EntityUriResponseStatus.NotFound, missing.Status);
        Assert.Null(missing.EntityUri);
    }

    [Fact]
    public async Task GetWppToken_ReturnsTheSharedTokenWhileItIsValid()
    {
        var token = await relay.Client.GetWppToken(relay.Auth, default);

        Assert.NotEmpty(token);
        // While the token stays valid, the same string is returned on the second call.
        Assert.Equal(token, await relay.Client.GetWppToken(relay.Auth, default));
    }

    [Fact]
    public async Task GetWppAccessToken_ReturnsAToken()
    {
        Assert.NotEmpty(await relay.Client.GetWppAccessToken(relay.Auth, default));
    }

    [Fact]
    public async Task Unauthorized_DropsTheTokenAndTheRetryWithANewOneSucceeds()
    {
        var before = await relay.Client.GetWppToken(relay.Auth, default);
        // After ForgetTokens, the relay refuses the token the client holds, so the first send gets
        // 401. The test expects the client to fetch a new token and send once more: two sends, and
        // a different token afterwards.
        relay.StandIn.ForgetTokens();

        var (response, sends) = await Execute("printer-1");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(2, sends);
        Assert.NotEqual(before, await relay.Client.GetWppToken(relay.Auth, default));
    }

    [Fact]
    public async Task OfflineDevice_IsRetriedAndThenAnsweredNotFound()
    {
        // printer-2 answers 503 with AVDBD100503 on every send. With WppRetries at 2 that makes
        // three sends, and the final status is expected as 404.
        var (response, sends) = await Execute("printer-2");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal(3, sends);
    }

    [Fact]
    public async Task UnknownCloudId_IsKeptOnTheInvalidListAndInactivated()
    {
        // printer-3 has no online or offline state, so databridge answers 404 with AVDBD101404.
        // The first run makes one send and lists the id; the second is expected to be answered
        // NotFound without any send.
        var (first, firstSends) = await Execute("printer-3");
        var (second, secondSends) = await Execute("printer-3");

        Assert.Equal((HttpStatusCode.NotFound, 1), (first.StatusCode, firstSends));
        Assert.Equal((HttpStatusCode.NotFound, 0), (second.StatusCode, secondSends));
        var status = EntityUriResponseStatus.Found;
        // Inactivation is started without waiting, so the test polls up to 50 times, 100 ms apart,
        // about 5 seconds in all, until the relay has removed printer-3.
        for (var wait = 0; wait < 50 && status != EntityUriResponseStatus.NotFound; wait++)
        {
            await Task.Delay(100);
            status = (await relay.Client.GetEntityUriResponse("device_status_v2", "printer-3", relay.Auth, default)).Status;
        }

        Assert.Equal(EntityUriResponseStatus.NotFound, status);
    }

    [Fact]
    public async Task SendHttpAsync_RequestThatCannotBeRead_IsBadRequest()
    {
        // Both a null request and a relative URI, which FromRequest rejects, are expected as 400
        // responses rather than exceptions.
        using var none = await relay.Client.SendHttpAsync("printer-1", null!, relay.Auth, default);
        using var relative = await relay.Client.SendHttpAsync("printer-1", new HttpRequestMessage(HttpMethod.Get, "/cdm/status"), relay.Auth, default);

        Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, relative.StatusCode);
    }

    /// <summary>
    /// Runs the request as SendHttpAsync does, counting what reaches the relay.
    /// </summary>
    private async Task<(HttpResponseMessage Response, int Sends)> Execute(string cloudId)
    {
        var sends = 0;
        // Each run gets a new session id and starts Attempts at zero.
        var requestData = await WppRequestData.FromRequest(DeviceRequest(), cloudId, default);
        var response = await relay.Client.ExecuteRequestAsync(
            (request, cancel) => { sends++; return relay.Client.httpClient.SendAsync(request, cancel); }, requestData, relay.Auth, default);
        return (response, sends);
    }
}
