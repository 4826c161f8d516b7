/*
 * Checks the desktop update flow against the fixture's update feed. UpdateChecker must find the
 * offered version and build for linux_deb. UpdateDownloader must refuse the package with
 * SignatureInvalid while TrustedPublicKeyPems is empty. Once the fixture's public key PEM is
 * added, it must accept the package and leave an installer with the package's content.
 */
using GalneRen.Desktop.Services.Updates;

namespace GalneRen.Tests.Servers;

/// <summary>The desktop's update check and download against the stand-in's update feed.</summary>
public class UpdateStandInTests(StandIn server) : IClassFixture<StandIn>
{
    [Fact]
    public async Task TheOfferedVersionIsFoundAndItsSignatureCountsOnlyWithATrustedKey()
    {
        var options = new DesktopUpdateOptions
        {
            AllowedDownloadHosts = ["127.0.0.1"],
            AllowLoopbackHttp = true,
            CurrentVersion = "1.0.0",
            CurrentBuild = 1,
        };
        var cache = Path.Combine(server.Folder, "cache");

        var check = await new UpdateChecker(options).CheckAsync("linux_deb", server.OrgUrl.ToString(), default);

        Assert.True(check.Succeeded);
        var offer = Assert.IsType<UpdateOffer>(check.Offer);
        Assert.Equal(("9.0.0", 9000), (offer.Version, offer.Build));
        var refused = await new UpdateDownloader(options, cache).DownloadAsync(offer, null, default);
        Assert.Equal(UpdateDownloadError.SignatureInvalid, refused.Error);

        var trusting = options with
        {
            TrustedPublicKeyPems = [await File.ReadAllTextAsync(Path.Combine(server.Updates, "update-signing-public.pem"))],
        };
        var accepted = await new UpdateDownloader(trusting, cache).DownloadAsync(offer, null, default);
        Assert.True(accepted.Succeeded);
        Assert.Equal("package", await File.ReadAllTextAsync(accepted.InstallerPath!));
    }
}
