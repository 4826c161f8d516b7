/*
 * Checks the two-step data reset. Request marks the folder and BlocksStartup reports that mark.
 * ApplyIfRequested then deletes the data, and the test expects licensing and ai-models to survive
 * and the mark to be gone.
 */
using GalneRen.Desktop.Services;

namespace GalneRen.Tests.Desktop.Services;

public sealed class DesktopResetTests : IDisposable
{
    private readonly string _appData = Directory.CreateTempSubdirectory("reset-").FullName;

    public void Dispose() => Directory.Delete(_appData, true);

    [Fact]
    public void A_requested_reset_clears_the_data_folder_but_keeps_licensing_and_models()
    {
        File.WriteAllText(Path.Combine(_appData, "focusfamily.db3"), "db");
        File.WriteAllText(Path.Combine(_appData, DesktopAppLock.FileName), "{}");
        Directory.CreateDirectory(Path.Combine(_appData, "documents"));
        File.WriteAllText(Path.Combine(_appData, "documents", "a.pdf"), "pdf");
        Directory.CreateDirectory(Path.Combine(_appData, "licensing"));
        File.WriteAllText(Path.Combine(_appData, "licensing", "lease.bin"), "lease");
        Directory.CreateDirectory(Path.Combine(_appData, "ai-models"));

        DesktopReset.Request(_appData);
        Assert.True(DesktopReset.BlocksStartup(_appData));

        // With one attempt allowed the call must return 0, which the test takes as a completed
        // reset.
        Assert.Equal(0, DesktopReset.ApplyIfRequested(_appData, attempts: 1));

        // Only the two kept folders remain, compared in sorted order; the database, the lock file
        // and documents are gone.
        Assert.Equal(
            ["ai-models", "licensing"],
            Directory.EnumerateFileSystemEntries(_appData).Select(Path.GetFileName).Order().ToArray());
        // The kept folder's contents survive as well, not just the folder itself.
        Assert.True(File.Exists(Path.Combine(_appData, "licensing", "lease.bin")));
        Assert.False(DesktopReset.BlocksStartup(_appData));
    }
}
