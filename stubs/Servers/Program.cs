// Stands in for the hosting of the organisation's server and the licensing server on this
// machine: the organisation server listens on --urls (default http://127.0.0.1:5080), the
// licensing server on --licensing-urls (default: the same address with the next port).
namespace GalneRen.Stubs.Servers;

public static class StandInServers
{
    public static async Task Main(string[] args)
    {
        var (org, licensing) = await StartAsync(args);
        Console.WriteLine($"Organisation server: {string.Join(", ", org.Urls)}");
        Console.WriteLine($"Licensing server: {string.Join(", ", licensing.Urls)}");
        await Task.WhenAll(org.WaitForShutdownAsync(), licensing.WaitForShutdownAsync());
    }

    /// <summary>Starts both servers; their actual addresses are in each one's Urls.</summary>
    public static async Task<(WebApplication Org, WebApplication Licensing)> StartAsync(string[] args)
    {
        var org = OrgServer.Build(args);
        var urls = org.Configuration["urls"] ?? "http://127.0.0.1:5080";
        var licensing = LicensingServer.Build(args, org.Configuration["licensing-urls"] ?? NextPort(urls));
        await org.StartAsync();
        await licensing.StartAsync();
        // The organisation server names the licensing server's actual address in its assertions.
        org.Configuration["licensing-urls"] = licensing.Urls.First() + "/";
        return (org, licensing);
    }

    /// <summary>The first address with its port raised by one (a free port stays free: 0).</summary>
    private static string NextPort(string urls)
    {
        var first = new UriBuilder(urls.Split(';')[0]);
        first.Port = first.Port == 0 ? 0 : first.Port + 1;
        return first.Uri.ToString().TrimEnd('/');
    }
}
