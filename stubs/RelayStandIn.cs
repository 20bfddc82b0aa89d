// A plain stand-in for the relay service and the devices behind it, not the service itself.
// It answers the calls that the library makes and keeps its state in memory. The devices and
// their states (online, offline, removed) come from the arguments, e.g. printer-1=online.
using System.Collections.Concurrent;
using System.Text;

namespace IXVEVO.JamServices.Libraries.Wpp.Stubs;

public class RelayStandIn
{
    private readonly ConcurrentDictionary<string, string> devices = new();
    private readonly ConcurrentDictionary<string, DateTime> wppTokens = new();

    public WebApplication App { get; private set; } = null!;

    public static RelayStandIn Create(string[] args)
    {
        var standIn = new RelayStandIn();
        foreach (var device in args.Where(a => !a.StartsWith('-') && a.Contains('=')).Select(a => a.Split('=', 2)))
        {
            standIn.devices[device[0]] = device[1];
        }

        var app = WebApplication.CreateBuilder(args).Build();
        app.MapPost("/InternalAPI/v2/WppTokens", (HttpRequest request) =>
            standIn.Issue(request, (token, expires) => standIn.wppTokens[token] = expires, (token, expires) => new { value = token, expirationDate = expires }));
        app.MapPost("/InternalAPI/v2/WppAccessToken", (HttpRequest request) =>
            standIn.Issue(request, (token, expires) => { }, (token, expires) => new { accessToken = token, expirationDate = expires }));
        app.MapGet("/InternalAPI/v2/WppEntities/{cloudId}", (HttpRequest request, string cloudId, string type) =>
        {
            if (!standIn.devices.ContainsKey(cloudId))
            {
                return Results.NotFound();
            }

            var found = type is "databridge" or "device_status_v2";
            var entityUri = $"{request.Scheme}://{request.Host}/{type}/{cloudId}";
            return Results.Ok(found ? new[] { new { entityUri } } : []);
        });
        app.MapDelete("/InternalAPI/v2/CloudId/{cloudId}", (string cloudId) =>
            standIn.devices.TryRemove(cloudId, out _) ? Results.Ok() : Results.NotFound());
        app.MapPost("/databridge/{cloudId}", async (HttpRequest request, string cloudId) =>
        {
            if (!standIn.HoldsToken(request))
            {
                return Results.Unauthorized();
            }

            switch (standIn.devices.GetValueOrDefault(cloudId))
            {
                case "online":
                    return Results.Bytes(await Device(request.Body), "application/octet-stream");
                case "offline":
                    return Results.Json(Errors("AVDBD100503"), statusCode: StatusCodes.Status503ServiceUnavailable);
                default:
                    return Results.Json(Errors("AVDBD101404"), statusCode: StatusCodes.Status404NotFound);
            }
        });
        app.MapGet("/device_status_v2/{cloudId}", (HttpRequest request, string cloudId) =>
        {
            if (!standIn.HoldsToken(request))
            {
                return Results.Unauthorized();
            }

            var state = standIn.devices.GetValueOrDefault(cloudId);
            return state is "online" or "offline"
                ? Results.Ok(new { connectionState = state, lastSeenTime = DateTime.UtcNow })
                : Results.NotFound();
        });

        standIn.App = app;
        return standIn;
    }

    /// <summary>
    /// For a test's own use: forgets the WPP tokens issued, so that the next call with one gets 401.
    /// </summary>
    public void ForgetTokens() => this.wppTokens.Clear();

    public void Run() => this.App.Run();

    private IResult Issue(HttpRequest request, Action<string, DateTime> keep, Func<string, DateTime, object> body)
    {
        if (!request.Headers.ContainsKey("Authorization"))
        {
            return Results.Unauthorized();
        }

        var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        var expires = DateTime.Now.AddHours(1);
        keep(token, expires);
        return Results.Ok(body(token, expires));
    }

    private bool HoldsToken(HttpRequest request)
    {
        var authorization = request.Headers.Authorization.ToString();
        return authorization.StartsWith("Bearer ")
            && this.wppTokens.TryGetValue(authorization["Bearer ".Length..], out var expires)
            && expires > DateTime.Now;
    }

    private static object Errors(string code) => new { wppErrors = new[] { new { code } } };

    /// <summary>
    /// The device: answers the raw request with a raw 200 response whose body tells the request's
    /// method, path and body.
    /// </summary>
    private static async Task<byte[]> Device(Stream rawRequest)
    {
        var reader = new MemoryStream();
        await rawRequest.CopyToAsync(reader);
        var text = Encoding.UTF8.GetString(reader.ToArray());
        var split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        var requestLine = text.Split("\r\n")[0].Split(' ');
        var body = $"{requestLine[0]} {requestLine.ElementAtOrDefault(1)}\n{(split < 0 ? "" : text[(split + 4)..])}";
        var bodyBytes = Encoding.UTF8.GetByteCount(body);
        return Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {bodyBytes}\r\n\r\n{body}");
    }
}
