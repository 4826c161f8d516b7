/*
 * Seeds demo data into a fresh store twice and expects the second SeedAsync to add nothing, then
 * checks the seeded counts and the single client signature. SignatureStorage is initialized with
 * the same paths and attachments that DesktopSignatureBlobStore later reads from. This lets the
 * seeded signature image be read back and checked with SignatureIntegrity.Verify.
 */
using GalneRen.App.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Services;
using GalneRen.Tests.Infrastructure;

namespace GalneRen.Tests.Desktop.Services;

/// <summary>Demo data seeded into a fresh store, and the client signature it makes.</summary>
public sealed class DemoDataTests : IAsyncLifetime
{
    private readonly TempStore _temp = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _temp.DisposeAsync();

    [Fact]
    public async Task Demo_data_seeds_once_and_its_signature_passes_the_integrity_check_until_the_image_changes()
    {
        var store = await _temp.OpenAsync();
        var paths = new DesktopBlobPaths(_temp.Root);
        SignatureStorage.Initialize(paths, _temp.Attachments);
        var demo = new DemoDataService(store, _temp.Clock, new ClientSignatureService(store, _temp.Clock));

        await demo.SeedAsync();
        // The second call must be a no-op: the case count stays at 16 only if nothing is seeded
        // twice.
        await demo.SeedAsync();

        var cases = await store.GetCasesAsync(includeArchived: true);
        Assert.Equal(16, cases.Count);
        Assert.Contains(cases, c => c.FileNumber == "26-014");
        Assert.NotEmpty(await store.WorkTimeEntries.AllAsync());
        Assert.NotEmpty(await store.Appointments.AllAsync());
        Assert.Equal(2, await store.StaffContactCards.CountAsync());

        // The demo's signature is written through the signature folder and read back as the time
        // editor reads it.
        var signature = Assert.Single(await store.ClientSignatures.AllAsync());
        var png = await new DesktopSignatureBlobStore(paths, _temp.Attachments).ReadAsync(signature.FileName);
        Assert.Equal(SignatureIntegrityState.Verified, SignatureIntegrity.Verify(signature, png));

        // Flipping the lowest bit of the last byte alters the image, so the check must turn to
        // Mismatch; a null image reads as Unavailable.
        png[^1] ^= 0x01;
        Assert.Equal(SignatureIntegrityState.Mismatch, SignatureIntegrity.Verify(signature, png));
        Assert.Equal(SignatureIntegrityState.Unavailable, SignatureIntegrity.Verify(signature, null));
    }
}
