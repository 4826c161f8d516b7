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

    public Uri OrgUrl => new(_org!.Urls.First() + "/");

    public Uri LicensingUrl => new(_licensing!.Urls.First() + "/");

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "dataroom", "Handbuch", "Formulare"));
        await File.WriteAllTextAsync(Path.Combine(Folder, "dataroom", "Handbuch", "Leitfaden.txt"), "Leitfaden");
        (_org, _licensing) = await StandInServers.StartAsync(
        [
            "--urls=http://127.0.0.1:0", "--licensing-urls=http://127.0.0.1:0",
            "--Logging:LogLevel:Default=Warning", $"--DataRoom={Path.Combine(Folder, "dataroom")}",
        ]);
    }

    public async Task DisposeAsync()
    {
        await _org!.DisposeAsync();
        await _licensing!.DisposeAsync();
        Directory.Delete(Folder, recursive: true);
    }
}
