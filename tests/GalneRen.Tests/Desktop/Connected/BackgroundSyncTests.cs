/*
 * Checks that a signed-in desktop starts a sync pass by itself once its main window is shown, and
 * that SyncWhenDueAsync runs a pass only while the retry backoff allows it. The test counts passes
 * through StatusChanged events and resets the count before each phase.
 */
using Avalonia.Headless.XUnit;
using GalneRen.App.Services;
using GalneRen.Desktop.Services;
using GalneRen.Tests.Servers;
using static GalneRen.Tests.Desktop.AppServicesTest;
using DesktopApp = GalneRen.Desktop.App;

namespace GalneRen.Tests.Desktop.Connected;

/// <summary>The sync the program runs by itself while signed in to the organisation server stand-in.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class BackgroundSyncTests(StandIn server) : IClassFixture<StandIn>
{
    [AvaloniaFact]
    public async Task Signed_in_the_program_syncs_after_start_and_at_each_turn_the_backoff_lets_through()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        await desktop.SignInAsync(server);
        var state = desktop.Get<AppState>();
        // Onboarding is marked done and saved before the main window is created.
        state.Settings.OnboardingCompleted = true;
        await state.SaveSettingsAsync(state.Settings);
        var sync = desktop.Get<DesktopSyncService>();
        var passes = 0;
        sync.StatusChanged += (_, _) => passes++;

        var main = new DesktopApp().CreateMainWindow(null);
        main.Show();
        // The pass starts without the test asking for it, so the test pumps UI jobs until the
        // first status change arrives.
        await SettleAsync(() => passes > 0);

        passes = 0;
        // A recorded failure with a five-minute delay makes the next due check skip the sync, so
        // no status change follows.
        sync.RetryBackoff.RecordFailure(TimeSpan.FromMinutes(5));
        await DesktopApp.SyncWhenDueAsync(sync);
        Assert.Equal(0, passes);
        // Recording a success clears the backoff, so the next due check runs a pass.
        sync.RetryBackoff.RecordSuccess();
        await DesktopApp.SyncWhenDueAsync(sync);
        Assert.NotEqual(0, passes);
        main.Close();
    }
}
