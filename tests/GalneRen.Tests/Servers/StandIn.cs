using GalneRen.Stubs.Servers;
using Microsoft.AspNetCore.Builder;

namespace GalneRen.Tests.Servers;

/// <summary>
/// The organisation server and licensing server stand-ins, started in this process on free ports
/// of 127.0.0.1, with a data room and an update folder of their own.
/// </summary>
public sealed class StandIn : IAsyncLifetime
{
    private WebApplication? _org;
    private WebApplication? _licensing;

    public string Folder { get; } = Directory.CreateTempSubdirectory("standin-").FullName;

    /// <summary>The update folder: the offer of version 9.0.0 (build 9000) for Debian and its package.</summary>
    public string Updates => Path.Combine(Folder, "updates");

    public Uri OrgUrl => new(_org!.Urls.First() + "/");

    public Uri LicensingUrl => new(_licensing!.Urls.First() + "/");

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "dataroom", "Handbuch", "Formulare"));
        await File.WriteAllTextAsync(Path.Combine(Folder, "dataroom", "Handbuch", "Leitfaden.txt"), "Leitfaden");
        Directory.CreateDirectory(Updates);
        await File.WriteAllTextAsync(Path.Combine(Updates, "FocusFamily-9.0.0-amd64.deb"), "package");
        await File.WriteAllTextAsync(Path.Combine(Updates, "client-updates.json"), """
            {"latest_compatible": {"linux": {"version": "9.0.0", "build": 9000}},
             "download_urls": {"linux_deb": "FocusFamily-9.0.0-amd64.deb"}}
            """);
        (_org, _licensing) = await StandInServers.StartAsync(
        [
            "--urls=http://127.0.0.1:0", "--licensing-urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning",
            $"--DataRoom={Path.Combine(Folder, "dataroom")}", $"--Updates={Updates}",
        ]);
    }

    public async Task DisposeAsync()
    {
        await _org!.DisposeAsync();
        await _licensing!.DisposeAsync();
        Directory.Delete(Folder, recursive: true);
    }
}
