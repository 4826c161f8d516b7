/*
 * Records time through the real TimeEditorViewModel, lists it in time tracking and signs it on a
 * shown SignatureWindow, all over the app's services. NewEntryEditorAsync and RecordAsync produce
 * a saved entry. SignatureSheet builds the signing view model for that entry, and DrawAndSignAsync
 * draws a stroke and signs. The tests check that a signature is stored and verified, that a sheet
 * whose entry changed after it was shown is refused, and that an entry dated in a closed report
 * period cannot be saved.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Security;
using GalneRen.Core.Services;
using GalneRen.Desktop.Controls;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;

namespace GalneRen.Tests.Desktop.Workday;

/// <summary>Time recorded in the time editor, listed in time tracking and signed by the client on the pad.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class TimeAndSignatureTests : AppServicesTest
{
    /// <summary>The time editor on a new entry with the case chosen.</summary>
    private static async Task<TimeEditorViewModel> NewEntryEditorAsync(Case kase)
    {
        var store = Get<IDataStore>();
        // Index 0 is the no-case choice with Guid.Empty, so CaseIndex 1 below selects the given
        // case.
        List<CaseOption> cases = [new(Guid.Empty, "—"), new(kase.Id, kase.Alias)];
        var editor = new TimeEditorViewModel(store, cases, await ActivityTypeChoices.ForEntryAsync(store, null), null,
            (await store.GetSettingsAsync()).ServerUserId);
        await editor.InitializeAsync();
        editor.CaseIndex = 1;
        return editor;
    }

    private static async Task<WorkTimeEntry> RecordAsync(Case kase, string minutes, string activity)
    {
        var store = Get<IDataStore>();
        var editor = await NewEntryEditorAsync(kase);
        editor.Minutes = minutes;
        editor.ActivityDescription = activity;
        await editor.SaveCommand.ExecuteAsync(null);
        // An empty Error after saving is how the editor reports success; EntityId then holds the
        // id of the stored entry.
        Assert.Equal("", editor.Error);
        return (await store.WorkTimeEntries.GetAsync(editor.EntityId))!;
    }

    private static SignatureViewModel SignatureSheet(Case kase, WorkTimeEntry entry) => new(Get<IDataStore>(), Get<IClock>(),
        Get<DesktopBlobPaths>(), Get<AttachmentProtectorProvider>(), kase.Id, null, [entry.Id]);

    private static async Task DrawAndSignAsync(SignatureViewModel sheet, string signer)
    {
        var window = new SignatureWindow { DataContext = sheet };
        window.Show();
        // The pad is looked up in the shown window, and one stroke of three points gives the sheet
        // ink, as HasInk confirms.
        window.FindControl<SignaturePadControl>("Pad")!.AddStroke([new Point(20, 60), new Point(80, 30), new Point(140, 70)]);
        Assert.True(sheet.HasInk);
        // The headless platform draws no pixels, so the pad's image stands in as a one-pixel PNG.
        sheet.RenderImage = () => TestImages.Png;
        sheet.SignerName = signer;
        await sheet.SignCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task Time_recorded_in_the_editor_is_listed_and_a_signature_drawn_on_the_pad_pins_it_and_verifies()
    {
        var store = Get<IDataStore>();
        var family = new Case { Alias = "Familie Nord" };
        await store.Cases.UpsertAsync(family);
        var entry = await RecordAsync(family, "90", "Hausbesuch");

        var tracking = Get<TimeTrackingViewModel>();
        await tracking.ActivateAsync();
        var row = Assert.Single(tracking.Entries);
        // 90 minutes show as 1 h 30 min, and as the only entry of the week it is also the week
        // total.
        Assert.Equal(("Hausbesuch", "1 h 30 min"), (row.Title, row.Duration));
        Assert.Equal("1 h 30 min", tracking.WeekTotal);

        var sheet = SignatureSheet(family, entry);
        await sheet.InitializeAsync();
        await DrawAndSignAsync(sheet, "Sandra Nord");
        Assert.Equal("", sheet.Error);
        var signature = sheet.Result!;
        // The signature image is written under the path that DesktopBlobPaths derives from the
        // signature's file name.
        Assert.True(File.Exists(Get<DesktopBlobPaths>().SignaturePath(signature.FileName)));

        var signed = (await store.WorkTimeEntries.GetAsync(entry.Id))!;
        Assert.Equal((SignatureState.Signed, signature.Id), (signed.SignatureState, signed.SignatureId));
        // The time editor reads the stored image back and checks it against the signed summary.
        var reopened = new TimeEditorViewModel(store, [new(Guid.Empty, "—"), new(family.Id, family.Alias)],
            await ActivityTypeChoices.ForEntryAsync(store, signed.ActivityTypeId), signed, null);
        await reopened.InitializeAsync();
        Assert.True(reopened.IsSigned);
        Assert.True(reopened.SignatureIntegrityOk);
        await tracking.ActivateAsync();
        Assert.Equal(SignatureState.Signed, Assert.Single(tracking.Entries).SignatureState);
    }

    [AvaloniaFact]
    public async Task A_sheet_whose_entry_changed_after_it_was_shown_is_not_signed()
    {
        var store = Get<IDataStore>();
        var family = new Case { Alias = "Familie Ost" };
        await store.Cases.UpsertAsync(family);
        var entry = await RecordAsync(family, "45", "Telefonat");
        var sheet = SignatureSheet(family, entry);
        await sheet.InitializeAsync();

        // The entry is changed while the client looks at the sheet.
        entry.Minutes = 60;
        // Saving the change after InitializeAsync makes the stored entry differ from the summary
        // the sheet captured, and SignCommand has to detect that.
        await store.WorkTimeEntries.UpsertAsync(entry);
        await DrawAndSignAsync(sheet, "Paul Ost");

        // The sheet refuses with the summary-changed message, shows the new 60 minutes, and stores
        // neither a signature nor a signed state.
        Assert.Equal(Localizer.T("Signature_ErrSummaryChanged"), sheet.Error);
        Assert.Contains("60", sheet.Summary);
        Assert.Null(sheet.Result);
        Assert.Empty(await store.ClientSignatures.AllAsync());
        Assert.Equal(SignatureState.NotSigned, (await store.WorkTimeEntries.GetAsync(entry.Id))!.SignatureState);
    }

    [AvaloniaFact]
    public async Task A_new_entry_dated_in_a_closed_period_of_its_case_is_refused()
    {
        var store = Get<IDataStore>();
        var family = new Case { Alias = "Familie Süd" };
        await store.Cases.UpsertAsync(family);
        var today = Get<IClock>().Today;
        // The closure the organisation's server sends once the month's report is closed.
        await store.ActivityReportClosures.UpsertAsync(new ActivityReportClosure
        {
            CaseId = family.Id, Scope = ClosureScope.Case, PeriodKind = ReportPeriodKind.Month,
            PeriodStart = new DateOnly(today.Year, today.Month, 1), State = ClosureState.Closed, ClosedByName = "Leitung",
        });
        // No date is set on the entry, so the refusal relies on the editor's default date falling
        // in the current month.
        var editor = await NewEntryEditorAsync(family);
        editor.Minutes = "30";

        await editor.SaveCommand.ExecuteAsync(null);

        // The refusal names who closed the period, and nothing is stored.
        Assert.Contains("Leitung", editor.Error);
        Assert.Empty(await store.WorkTimeEntries.AllAsync());
    }
}
