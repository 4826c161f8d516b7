/*
 * Exercises the licence window and the licensed AI tools on desktop services that ConnectedDesktop
 * builds against the StandIn fixture, where the account holds no licence. Each test starts and
 * disposes a desktop of its own. Tests first show that the gate refuses, then go past it: either
 * with a server client built as the sync builds it, or with AI view models given the local
 * heuristic model directly.
 */
using System.Text;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GalneRen.App.Services.Sync;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Security;
using GalneRen.Core.Services.Ai;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Export.Rendering;
using GalneRen.Licensing.Contracts;
using GalneRen.Sync.Client;
using GalneRen.Tests.Servers;

namespace GalneRen.Tests.Desktop.Connected;

/// <summary>The licence window and the licensed AI tools, on the app's services without a licence.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class LicenceTests(StandIn server) : IClassFixture<StandIn>
{
    [AvaloniaFact]
    public async Task The_licence_shows_free_and_the_licensing_server_refuses_the_account_the_purchase_and_a_recovery()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        var licence = desktop.Get<LicenseViewModel>();
        var browsed = new List<string>();
        // The browser is replaced by a recorder, so the empty list below proves that the refused
        // purchase never opened a page.
        licence.OpenExternal = url => { browsed.Add(url); return true; };

        await licence.LoadAsync();
        // Localizer.T resolves resource keys, so these checks follow the current UI language.
        Assert.Equal(Localizer.T("License_PlanFree"), licence.PlanText);
        Assert.Equal(Localizer.T("License_FreeNoAccount"), licence.StatusText);
        Assert.True(licence.IdUnavailable);
        Assert.True(licence.CanSubscribe);

        // The licensing server refuses the subscription: the error feedback shows, waiting ends
        // and nothing is opened.
        await licence.SubscribeMonthlyCommand.ExecuteAsync(null);
        Assert.True(licence.IsFeedbackError);
        Assert.False(licence.IsWaiting);
        Assert.Empty(browsed);

        licence.ToggleExistingCommand.Execute(null);
        // A random id with a made-up code; the server refuses it, and the form stays open for a
        // correction.
        licence.ExistingId = Guid.NewGuid().ToString();
        licence.ExistingCode = "K7QX-2M9P-WR4T";
        await licence.ApplyExistingCommand.ExecuteAsync(null);
        Assert.True(licence.IsFeedbackError);
        Assert.True(licence.ShowExistingForm);
        // A forced refresh confirms that the refusal left neither an identity nor premium access
        // behind.
        var status = await desktop.Get<ILicenseService>().RefreshAsync(true);
        Assert.False(status.HasIdentity);
        Assert.False(status.PremiumActive);
    }

    [AvaloniaFact]
    public async Task A_sync_after_sign_in_stops_at_the_licence_gate_and_behind_it_the_offline_grant_checks_out()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        await desktop.SignInAsync(server);
        // The sync stops at the gate and returns the localised licence-required message.
        Assert.Equal(Localizer.T("Sync_LicenseRequired"), await desktop.Get<DesktopSyncService>().SyncNowAsync());
        // Stopping at the gate writes no crash report for the offline access refresh.
        Assert.DoesNotContain(Directory.CreateDirectory(DesktopCrashPaths.QueueDirectory).GetFiles(),
            f => File.ReadAllText(f.FullName).Contains("DesktopSync.OfflineAccessRefresh"));

        // Offline access manager over the app's secure store, using the system clock.
        var offline = new OfflineAccessManager(new SecureStoreOfflineAccessStorage(desktop.Get<ISecureKeyValueStore>()), TimeProvider.System);
        var access = await desktop.BehindTheGateAsync(async (api, profile) =>
        {
            var user = (await api.GetMeAsync()).UserId;
            // The grant is refreshed and then evaluated with the same server instance, user and
            // device ids; otherwise the grant would not match.
            await offline.RefreshAsync(api, profile.ServerInstanceId, user, api.DeviceId!.Value);
            return await offline.EvaluateAsync(profile.ServerInstanceId, user, api.DeviceId.Value);
        });
        Assert.Equal(OfflineAccessState.Valid, access.State);
    }

    [AvaloniaFact]
    public async Task The_ai_tools_stay_behind_the_gate_and_beyond_it_the_chat_answers_and_easy_language_and_the_vignette_are_made()
    {
        await using var desktop = await ConnectedDesktop.StartAsync(server);
        var store = desktop.Get<IDataStore>();
        var family = new Case { Alias = "Familie Berger" };
        await store.Cases.UpsertAsync(family);
        await store.Persons.UpsertAsync(new Person { CaseId = family.Id, DisplayName = "Jana Berger", GivenName = "Jana", FamilyName = "Berger", IsChild = true });
        await store.Goals.UpsertAsync(new Goal { CaseId = family.Id, Title = "Jana geht jeden Tag zur Schule", Status = GoalStatus.Active });
        await store.Agreements.UpsertAsync(new Agreement { CaseId = family.Id, Description = "Die Eltern rufen die Lehrerin an" });

        var refused = new List<ProFeature>();
        // Records each refused feature instead of showing the upgrade dialog. The finally block
        // restores the dialog.
        DesktopProGate.ShowOverride = feature => { refused.Add(feature); return Task.CompletedTask; };
        try
        {
            var detail = new CaseDetailViewModel(store, desktop.Get<DesktopBlobPaths>(), desktop.Get<IDocumentBlobStore>(),
                desktop.Get<AttachmentProtectorProvider>(), desktop.Get<IContactActionService>(), family);
            await detail.OpenEasyLanguageCommand.ExecuteAsync(null);
            await detail.OpenVignetteCommand.ExecuteAsync(null);
        }
        finally
        {
            DesktopProGate.ShowOverride = null;
        }
        // Both commands were refused, in the order they were run.
        Assert.Equal([ProFeature.EasyLanguage, ProFeature.CaseVignette], refused);
        Assert.False(desktop.Get<IFeatureGate>().IsEnabled(LicenseFeature.AiChat));

        var model = new HeuristicAiModel();
        // The chat runs on the local heuristic model, which needs no server.
        var chat = new AiChatViewModel(new LocalAiChat(model));
        await chat.ActivateAsync();
        chat.Input = "Was sollte beim nächsten Hausbesuch besprochen werden?";
        await chat.SendCommand.ExecuteAsync(null);
        // The reply reaches Messages through the UI thread, so pending jobs run before the last
        // message is read.
        Dispatcher.UIThread.RunJobs();
        Assert.StartsWith(AiStrings.Get("Ai_Heuristic_Intro"), chat.Messages[^1].Text);

        var clock = desktop.Get<IClock>();
        var easy = new EasyLanguageViewModel(store, clock, family.Id, new LocalTextGenerator(model), aiEntitled: true);
        await easy.LoadAsync();
        // The goal is shown with a closing full stop added.
        Assert.Equal("Jana geht jeden Tag zur Schule.", Assert.Single(easy.Goals).Text);
        await easy.RewriteCommand.ExecuteAsync(null);
        Assert.True(easy.AiAssisted);
        Assert.NotNull(easy.BuildDocument());

        // The vignette is pseudonymised: the rendered JSON keeps the goal text but not the child's
        // given name.
        var vignette = await new CaseVignetteViewModel(store, clock, family.Id, desktop.Get<IPseudonymizationService>()).BuildDocumentAsync();
        var text = Encoding.UTF8.GetString(new JsonRenderer().Render(vignette!, ExportFormat.Json));
        Assert.Contains("geht jeden Tag zur Schule", text);
        Assert.DoesNotContain("Jana", text);
    }
}
