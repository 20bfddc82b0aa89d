using System.Net;
using System.Net.Http.Headers;
using IXVEVO.JamServices.Libraries.Wpp.Stubs;
using Xunit;

namespace IXVEVO.JamServices.Libraries.Wpp.Tests;

/// <summary>
/// One stand-in relay on a free port and one client made as a caller makes it, for the tests of
/// the "relay" collection: the client's token caches and tracers are process-wide.
/// </summary>
public sealed class StandInFixture : IAsyncLifetime
{
    public RelayStandIn StandIn { get; } = RelayStandIn.Create(
        ["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "printer-1=online", "printer-2=offline", "printer-3=removed"]);
    public WppClient Client { get; private set; } = null!;
    public string BaseAddress => StandIn.App.Urls.First();
    public IWppAuthSettings Auth { get; } = new AuthSettings();

    public async Task InitializeAsync()
    {
        await StandIn.App.StartAsync();
        Client = new WppClient(new Settings(BaseAddress), new RecordingTracer(TracerLevel.WARN));
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await StandIn.App.DisposeAsync();
    }

    private sealed class Settings(string jamServicesUri) : IWppSettingsSource
    {
        /// <summary>
        /// null! gives a null retry policy and proxy while silencing the nullable warnings.
        /// </summary>
        public double[] WppRetryPolicy => null!;
        public TimeSpan WppRetryDelay => TimeSpan.FromMilliseconds(10);
        /// <summary>
        /// With two retries, the offline-device test expects three sends in all.
        /// </summary>
        public int WppRetries => 2;
        public TimeSpan WppInvalidCloudIdCacheTimeout => TimeSpan.FromMinutes(1);
        public TimeSpan WppEntityCacheTimeout => TimeSpan.FromMinutes(1);
        public string JamServicesUri => jamServicesUri;
        public IWebProxy WebProxy => null!;
    }

    private sealed class AuthSettings : IWppAuthSettings
    {
        public AuthenticationHeaderValue HeaderValue { get; } = new("Basic", "dGVzdDp0ZXN0");
    }
}

/// <summary>
/// xUnit shares one fixture across the tests of this collection and runs them one at a time.
/// </summary>
[CollectionDefinition("relay")]
public class RelayCollection : ICollectionFixture<StandInFixture>
{
}

/// <summary>
/// Records every line in order, keeping the level it is given for the Tracer to read.
/// </summary>
public sealed class RecordingTracer(TracerLevel level) : ITracerSupport
{
    public List<string> Lines { get; } = [];
    public void WriteLine(string msg) => Lines.Add(msg);
    public string HostName => "host";
    public TracerLevel Level => level;
}
