// Calls each public call of IWppClient once, as a caller does:
//   dotnet run --project example -- <JamServicesUri> <cloudId> <device path>
using System.Net;
using System.Net.Http.Headers;
using IXVEVO.JamServices.Libraries.Wpp;

if (args.Length < 3)
{
    Console.WriteLine("usage: <JamServicesUri> <cloudId> <device path>");
    return 1;
}

var (jamServicesUri, cloudId, path) = (args[0], args[1], args[2]);
var auth = new AuthSettings();
// `using var` disposes the client when the top-level statements end. SettingsSource supplies the
// relay address and retry settings, and ConsoleTracer prints the trace lines the client writes.
using var client = new WppClient(new SettingsSource(jamServicesUri), new ConsoleTracer());
var cancel = CancellationToken.None;

// Only whether the token is empty is printed, never the token itself.
var token = await client.GetWppToken(auth, cancel);
Console.WriteLine($"GetWppToken: {(token.Length > 0 ? "a token" : "no token")}");
Console.WriteLine($"GetWppAccessToken: {((await client.GetWppAccessToken(auth, cancel)).Length > 0 ? "a token" : "no token")}");
Console.WriteLine($"GetEntityUri databridge: {await client.GetEntityUri("databridge", cloudId, auth, cancel)}");
var status = await client.GetEntityUriResponse("device_status_v2", cloudId, auth, cancel);
Console.WriteLine($"GetEntityUriResponse device_status_v2: {status.Status} {status.EntityUri} {status.Message}");
await Print("PingAsync by cloud id", client.PingAsync(cloudId, auth, cancel));
// The second PingAsync overload needs the status address, so it runs only when the lookup found
// one. The token is wrapped with a local expiry five minutes ahead, in local time, matching the
// DateTime.Now check in WppToken.IsValid.
if (status.EntityUri != null)
{
    var wppToken = new WppToken { Value = token, ExpirationDate = DateTime.Now.AddMinutes(5) };
    await Print("PingAsync with the status address", client.PingAsync(cloudId, status.EntityUri, wppToken, cancel));
}

// The localhost base only makes the URI absolute, which WppRequestData.FromRequest requires.
// WppContent sends on only the path and query, so a path argument of "cdm/status" goes out as
// "/cdm/status".
var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri("http://localhost"), path)) { Content = new StringContent("hello device") };
await Print($"SendHttpAsync POST {path}", client.SendHttpAsync(cloudId, request, auth, cancel));
return 0;

// Awaits the call, prints the status as a number and a name, then every response and content
// header, then the body as text, and disposes the response.
static async Task Print(string call, Task<HttpResponseMessage> answer)
{
    using var response = await answer;
    Console.WriteLine($"{call}: {(int)response.StatusCode} {response.StatusCode}");
    foreach (var header in response.Headers.Concat(response.Content.Headers))
    {
        Console.WriteLine($"  {header.Key}: {string.Join(", ", header.Value)}");
    }

    Console.WriteLine($"  {await response.Content.ReadAsStringAsync()}");
}

class SettingsSource(string jamServicesUri) : IWppSettingsSource
{
    public double[] WppRetryPolicy { get; } = [0.2, 0.4];
    public TimeSpan WppRetryDelay => TimeSpan.FromSeconds(0.2);
    public int WppRetries => 2;
    public TimeSpan WppInvalidCloudIdCacheTimeout => TimeSpan.FromMinutes(10);
    public TimeSpan WppEntityCacheTimeout => TimeSpan.FromMinutes(10);
    public string JamServicesUri => jamServicesUri;
    public IWebProxy? WebProxy => null;
}

class ConsoleTracer : ITracerSupport
{
    public void WriteLine(string msg) => Console.WriteLine("  trace: " + msg);
    public string HostName => Environment.MachineName;
    /// <summary>
    /// With WARN, Tracer passes only warning and error lines, as the level test in RuleTests
    /// checks.
    /// </summary>
    public TracerLevel Level => TracerLevel.WARN;
}

class AuthSettings : IWppAuthSettings
{
    public AuthenticationHeaderValue HeaderValue { get; } = new("Basic", "ZXhhbXBsZTpleGFtcGxl");
}
