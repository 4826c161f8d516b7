/*
 * Drives the desktop's server jobs end to end. Each test starts one or two ConnectedDesktop
 * instances against the shared server fixture, signs in where needed and syncs through SyncAsync.
 * The tests cover conflicts from two data folders and how they are resolved, a delegation followed
 * by a case transfer, data room entries with offline copies, crash-report upload with the about
 * window's version, and the update banner refusing the feed's signature. xUnit creates one server
 * instance for the whole class through IClassFixture, so server state left by one test is still
 * there for the next. The AppServicesCollection keeps these tests from running in parallel with
 * each other.
 */
using System.Text;
using Avalonia.Headless.XUnit;
using GalneRen.App.Services;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Services.Updates;
using GalneRen.Desktop.ViewModels;
using Avalonia.Controls;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Security;
using GalneRen.Tests.Servers;
using GalneRen.Sync.Client;
using GalneRen.App.Services.Sync;
using GalneRen.Infrastructure.Persistence.Sync;
using GalneRen.Core.Services.Sharing;
using static GalneRen.Tests.Desktop.AppServicesTest;

namespace GalneRen.Tests.Desktop.Connected;

/// <summary>The desktop's server jobs against the organisation server stand-in.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class OrganisationServerTests(StandIn server) : IClassFixture<StandIn>
{
    /// <summary>
    /// Every sync in this class goes through ConnectedDesktop.SyncBehindTheGateAsync, so all tests
    /// sync the same way.
    /// </summary>
    private static Task SyncAsync(ConnectedDesktop desktop) => desktop.SyncBehindTheGateAsync();

    [AvaloniaFact]
    public async Task Cases_edited_on_two_data_folders_show_conflicts_that_the_settings_resolve_so_a_transfer_is_allowed()
    {
        // The first desktop creates two cases and pushes them, so the server holds the baseline
        // that both data folders start from.
        await using var first = await ConnectedDesktop.StartAsync(server);
        await first.SignInAsync(server);
        var store = first.Get<IDataStore>();
        var family = new Case { Alias = "Familie Sonnenberg" };
        var other = new Case { Alias = "Familie Weber" };
        await store.Cases.UpsertAsync(family);
        await store.Cases.UpsertAsync(other);
        await SyncAsync(first);

        // A second desktop against the same server acts as another data folder, and its first sync
        // pulls both cases.
        await using var second = await ConnectedDesktop.StartAsync(server);
        await second.SignInAsync(server);
        await SyncAsync(second);
        // Both cases are renamed on the second folder and pushed, so "Familie Weber", for example,
        // becomes "Familie Weber-Kraus" on the server.
        foreach (var id in new[] { family.Id, other.Id })
        {
            var arrived = await second.Get<IDataStore>().Cases.GetAsync(id);
            arrived!.Alias += "-Kraus";
            await second.Get<IDataStore>().Cases.UpsertAsync(arrived);
        }
        await SyncAsync(second);
        // The first folder now edits the same two cases from the older baseline, so its next sync
        // finds both changed on both sides, which gives two conflicts.
        family.Alias += " (alt)";
        other.Alias += " (alt)";
        await store.Cases.UpsertAsync(family);
        await store.Cases.UpsertAsync(other);
        await SyncAsync(first);

        var settings = first.Get<SettingsViewModel>();
        await settings.LoadAsync();
        // Each conflict is described by the first folder's local alias, and the list is ordered so
        // the check does not depend on listing order.
        Assert.Equal(["Familie Sonnenberg (alt)", "Familie Weber (alt)"], settings.Conflicts.Select(c => c.Description).Order());
        var shell = first.Get<ShellViewModel>();
        shell.RefreshSyncStatus();
        // The shell's status line shows the conflict count formatted into the localized
        // Conflict_Count text, here 2.
        Assert.Contains(string.Format(Localizer.T("Conflict_Count"), 2), shell.SyncStatusText);

        // Keeping the local version of one conflict queues its local edit again, which shows as
        // exactly one pending operation.
        await settings.KeepMineCommand.ExecuteAsync(settings.Conflicts.Single(c => c.EntityId == family.Id));
        Assert.Equal(1, await ((StoreSyncLocalStore)first.Get<ISyncScopeManager>()).PendingOperationCountAsync());
        // Taking the server's version for the remaining conflict replaces the local alias with the
        // second folder's "Familie Weber-Kraus".
        await settings.TakeServerCommand.ExecuteAsync(Assert.Single(settings.Conflicts));
        Assert.Equal("Familie Weber-Kraus", (await store.Cases.GetAsync(other.Id))?.Alias);
        Assert.Empty(settings.Conflicts);
        var sync = first.Get<DesktopSyncService>();
        Assert.Equal(0, sync.OpenConflictCount);

        // The transfer's check past its sync (DesktopSyncService.PrepareCaseTransferAsync): no backlog, no conflict.
        await SyncAsync(first);
        var local = (StoreSyncLocalStore)first.Get<ISyncScopeManager>();
        // One more sync leaves zero pending operations and zero open conflicts, and with those
        // counts Readiness reports Ready.
        Assert.Equal(CaseTransferReadiness.Ready, CaseTransferRules.Readiness(true,
            await local.PendingOperationCountAsync(), await local.OpenConflictCountAsync(), 0));
    }

    [AvaloniaFact]
    public async Task A_delegation_set_in_the_case_detail_reaches_the_server_and_a_transferred_case_leaves_the_device()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        await desktop.SignInAsync(server);
        var store = desktop.Get<IDataStore>();
        var family = new Case { Alias = "Familie Lindner" };
        await store.Cases.UpsertAsync(family);
        await SyncAsync(desktop);

        // The detail view model is built directly over the desktop's services for the case that
        // was just synced.
        var detail = new CaseDetailViewModel(store, desktop.Get<DesktopBlobPaths>(), desktop.Get<IDocumentBlobStore>(),
            desktop.Get<AttachmentProtectorProvider>(), desktop.Get<IContactActionService>(), family);
        // Two activations running at the same time must still end with a single participant who is
        // the owner.
        await Task.WhenAll(detail.ActivateAsync(), detail.ActivateAsync());
        Assert.True(Assert.Single(detail.Participants).IsOwner);
        // The colleague is picked by index into DelegationColleagueNames, and IndexOf gives -1 if
        // the name is absent.
        detail.DelegationColleagueIndex = Array.IndexOf(detail.DelegationColleagueNames, "Kollegin Zwei");
        await detail.AddDelegationCommand.ExecuteAsync(null);
        // An empty DelegationError together with one listed delegation shows that the delegation
        // was accepted.
        Assert.Equal("", detail.DelegationError);
        Assert.Equal("Kollegin Zwei", Assert.Single(detail.Delegations).DisplayName);

        var sync = desktop.Get<DesktopSyncService>();
        // TryGetColleaguesAsync may return null, and `?? []` turns that into an empty list, so
        // Assert.Single then fails instead of throwing on null.
        var colleague = Assert.Single(await sync.TryGetColleaguesAsync() ?? []);
        // The transfer runs through BehindTheGateAsync with keepAccess false, so the current user
        // keeps no access to the case.
        Assert.Equal(CaseTransferOutcome.Transferred, await desktop.BehindTheGateAsync((api, _) =>
            CaseTransfer.ExecuteAsync(api, family.Id, colleague.UserId, keepAccess: false)));
        // The sync after the transfer removes the case from the local store, which GetAsync
        // returning null confirms.
        await SyncAsync(desktop);
        Assert.Null(await store.Cases.GetAsync(family.Id));
    }

    [AvaloniaFact]
    public async Task The_data_room_lists_the_servers_entries_and_opens_a_copy_kept_offline()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        await desktop.SignInAsync(server);
        var room = desktop.Get<DesktopDataRoom>();
        var opened = new List<string>();
        // The view model receives the data room client, the offline store, an "open" folder under
        // the app data, and four callbacks. opened.Add records each path handed out for opening,
        // the two-argument callback always answers false, the other always answers true, and the
        // clock returns local time.
        var vm = new DataRoomViewModel(room.Client, room.Offline, Path.Combine(desktop.AppData, "open"),
            opened.Add, (_, _) => Task.FromResult(false), () => true, () => DateTimeOffset.Now);

        await vm.LoadAsync();
        // Entries keep arriving after LoadAsync returns, so the test waits until a file entry
        // shows up.
        await SettleAsync(() => vm.Entries.Any(e => !e.IsFolder));
        Assert.Equal("Handbuch", Assert.Single(vm.Sources).Source.Name);
        var guide = Assert.Single(vm.Entries, e => !e.IsFolder);
        Assert.Equal("Leitfaden.txt", guide.Name);
        // Saving the guide offline marks it IsSavedOffline and adds exactly one offline item.
        await vm.SaveOfflineCommand.ExecuteAsync(guide);
        Assert.True(guide.IsSavedOffline);

        await vm.OpenOfflineItemCommand.ExecuteAsync(Assert.Single(vm.OfflineItems));
        // Opening the offline item passes one path to the open callback, and the file at that path
        // holds the server's content "Leitfaden".
        Assert.Equal("Leitfaden", await File.ReadAllTextAsync(Assert.Single(opened)));
    }

    [AvaloniaFact]
    public async Task A_recorded_failure_reaches_the_server_with_the_next_sync_and_about_shows_the_version()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        await desktop.SignInAsync(server);
        // Record writes the failure into the crash queue directory, which must not be empty before
        // the upload.
        CrashReporter.Record(new InvalidOperationException("Export hängt"), "Test.Export");
        Assert.NotEmpty(Directory.GetFiles(DesktopCrashPaths.QueueDirectory));

        await desktop.BehindTheGateAsync(async (api, _) =>
        {
            // The device info uses fixed values, and the upload sends the queued reports so the
            // queue directory ends up empty.
            await CrashReportUploader.UploadPendingAsync(api, new CrashDeviceInfo("1.0.0", "Linux", "Debian", "x64"), DesktopCrashPaths.QueueDirectory);
            // BehindTheGateAsync expects a result from the lambda, so it returns true.
            return true;
        });

        Assert.Empty(Directory.GetFiles(DesktopCrashPaths.QueueDirectory));
        var about = new GalneRen.Desktop.Views.AboutWindow();
        // VersionText must read "Version", then a three-part version, then a build number in
        // parentheses, for example "Version 1.2.3 (45)".
        Assert.Matches(@"^Version \d+\.\d+\.\d+ \(\d+\)$", about.FindControl<TextBlock>("VersionText")!.Text);
    }

    [AvaloniaFact]
    public async Task At_start_the_banner_shows_the_version_the_feed_offers_and_refuses_its_untrusted_signature()
    {
        // This test never signs in, because the banner check runs at start without a session.
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        var state = desktop.Get<AppState>();
        // Onboarding is marked completed and saved before the main window is created.
        state.Settings.OnboardingCompleted = true;
        await state.SaveSettingsAsync(state.Settings);
        var banner = desktop.Get<UpdateBannerViewModel>();
        Assert.False(banner.IsVisible);

        // Creating and showing the main window starts the update check, and only after that does
        // the banner become visible, offering the feed's 9.0.0.
        var main = new GalneRen.Desktop.App().CreateMainWindow(null);
        main.Show();
        await SettleAsync(() => banner.IsVisible);
        Assert.Equal(string.Format(Localizer.T("Update_Available"), "9.0.0"), banner.Title);

        // Installing fails the feed's signature check, so the banner shows the localized signature
        // error and never becomes ready.
        await banner.InstallCommand.ExecuteAsync(null);
        Assert.Equal(Localizer.T("Update_ErrorSignature"), banner.Error);
        Assert.False(banner.IsReady);
        main.Close();
    }
}
