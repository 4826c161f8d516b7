/*
 * Drives the sharing, measures and documentation parts of the case detail screen. Each command
 * opens a dialog or calls the store or the optional sync service, then rebuilds the bound
 * collections from fresh data through one of the Load methods. Participants, delegations and
 * colleague choices come from DesktopSyncService, and each falls back to an empty or unavailable
 * state when that service is absent. Measures and documentations are read from the local store.
 * Documentations are cached in _documentations so that filtering and sorting can run again without
 * another store read.
 */
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Export;
using GalneRen.Core.Services.Billing;
using Avalonia.Controls;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class CaseDetailViewModel : ViewModelBase
{
    [RelayCommand]
    private async Task DeleteReview(ReviewRow? row)
    {
        // Only editable rows are deleted, and only after the user confirms.
        if (row == null || !row.IsEditable) return;
        if (!await ConfirmDeleteAsync(Localizer.T("Reviews_ConfirmDelete")))
            return;

        // Goals linked to this review are unlinked and saved first, so that no goal still points
        // at the deleted review.
        foreach (var g in _goals.Where(g => g.ReviewId == row.Id))
        {
            g.ReviewId = null;
            await _store.Goals.UpsertAsync(g);
        }
        await _store.HelpPlanReviews.DeleteAsync(row.Id);
        await LoadRoadmapAsync();
    }

    [RelayCommand]
    private async Task OpenActivityReport()
    {
        // If no shell is registered, the command does nothing.
        if (OptionalService<ShellViewModel>() is { } shell)
            await shell.OpenActivityReportsAsync(_case.Id);
    }

    private async Task LoadParticipantsAsync(DesktopSyncService? sync)
    {
        // Without a sync service the list stays null, and CaseOwnership decides the rows and the
        // owner flag from that null.
        var list = sync == null ? null : await sync.TryGetCaseParticipantsAsync(_case.Id);
        // Cleared after the fetch, so two loads running at once do not both fill the list.
        Participants.Clear();
        foreach (var row in CaseOwnership.Rows(list))
            Participants.Add(row);
        HasParticipants = Participants.Count > 0;
        IsCaseOwner = CaseOwnership.IsOwner(list, sync?.CurrentUserId);
    }

    private async Task LoadDelegationsAsync()
    {
        var sync = OptionalService<DesktopSyncService>();
        // The error from an earlier add attempt is cleared each time the list is rebuilt.
        DelegationError = "";
        // Participants are reloaded with the same sync instance so that ownership stays in step
        // with the delegations.
        await LoadParticipantsAsync(sync);
        var list = sync == null ? null : await sync.TryGetCaseDelegationsAsync(_case.Id);
        Delegations.Clear();
        // A null list means the delegations could not be fetched, which differs from an empty
        // list, so the two flags switch to the unavailable view.
        if (list == null)
        {
            DelegationsAvailable = false;
            DelegationsUnavailable = true;
            return;
        }
        DelegationsAvailable = true;
        DelegationsUnavailable = false;
        foreach (var d in list)
        {
            // Any state other than scheduled, revoked or expired is shown with the active label.
            var key = d.State switch { "scheduled" => "Share_DelegationStateScheduled", "revoked" => "Share_DelegationStateRevoked", "expired" => "Share_DelegationStateExpired", _ => "Share_DelegationStateActive" };
            // The stored end is exclusive, at midnight after the last day, so one minute is
            // subtracted to show the last included day. A chosen end of the 10th is stored as the
            // 11th at 00:00 local time and shown as the 10th.
            var period = $"{d.ValidFromUtc.ToLocalTime():d} – {d.ValidUntilUtc.ToLocalTime().AddMinutes(-1):d}";
            // Only active or scheduled delegations get a revocable row.
            Delegations.Add(new DelegationRow(d.Id, d.UserDisplayName, period, Localizer.T(key), d.State == "active" || d.State == "scheduled"));
        }
        // Colleagues are fetched only while the id list is empty, so later reloads reuse the first
        // successful result.
        if (_delegationColleagueIds.Count == 0 && sync != null)
        {
            if (await sync.TryGetColleaguesAsync() is { } colleagues)
            {
                _delegationColleagueIds.Clear();
                // Ids and names are filled from the same sequence so that a picker index selects
                // the matching id.
                _delegationColleagueIds.AddRange(colleagues.Select(c => c.UserId));
                DelegationColleagueNames = colleagues.Select(c => c.DisplayName).ToArray();
            }
        }
    }

    [RelayCommand]
    private async Task AddDelegationAsync()
    {
        var sync = OptionalService<DesktopSyncService>();
        // The selected index must point into _delegationColleagueIds. A picker with nothing
        // selected gives -1 and stops here.
        if (sync == null || DelegationColleagueIndex < 0 || DelegationColleagueIndex >= _delegationColleagueIds.Count) return;
        // Missing dates default to today and to 14 days from today.
        var fromDate = (DelegationFrom ?? DateTimeOffset.Now).Date;
        // One day is added to turn the inclusive last day into an exclusive midnight bound, which
        // the display above reverses.
        var untilDate = (DelegationUntil ?? DateTimeOffset.Now.AddDays(14)).Date.AddDays(1);
        // The offset is looked up for each date, so a range that crosses a daylight saving change
        // still starts and ends at local midnight.
        var from = new DateTimeOffset(fromDate, TimeZoneInfo.Local.GetUtcOffset(fromDate)).ToUniversalTime();
        var until = new DateTimeOffset(untilDate, TimeZoneInfo.Local.GetUtcOffset(untilDate)).ToUniversalTime();
        var (ok, code) = await sync.TryCreateCaseDelegationAsync(_case.Id, _delegationColleagueIds[DelegationColleagueIndex], from, until);
        if (!ok)
        {
            // Known server codes map to specific messages, and any other code shows the general
            // error.
            DelegationError = code switch
            {
                "delegation.overlapping" => Localizer.T("Delegation_Overlapping"),
                "delegation.too_long" => Localizer.T("Delegation_TooLong"),
                "delegation.invalid_interval" => Localizer.T("Delegation_InvalidInterval"),
                "delegation.already_expired" => Localizer.T("Delegation_AlreadyExpired"),
                "delegation.self_target" => Localizer.T("Delegation_SelfTarget"),
                "delegation.invalid_target" => Localizer.T("Delegation_InvalidTarget"),
                "access.assign_forbidden" => Localizer.T("Delegation_NotAllowed"),
                _ => Localizer.T("Common_Error")
            };
            return;
        }
        await LoadDelegationsAsync();
    }

    [RelayCommand]
    private async Task RevokeDelegationAsync(DelegationRow? row)
    {
        var sync = OptionalService<DesktopSyncService>();
        if (sync == null || row == null) return;
        // The result is not checked, and the reload shows whatever state the server now reports.
        await sync.TryRevokeCaseDelegationAsync(_case.Id, row.Id);
        await LoadDelegationsAsync();
    }

    [RelayCommand]
    private async Task TransferCaseAsync()
    {
        var sync = OptionalService<DesktopSyncService>();
        TransferStatus = "";
        var colleagues = sync == null ? null : await sync.TryGetColleaguesAsync();
        var caseId = _case.Id;
        // Participants are asked for only when colleagues could be fetched. Otherwise IsPrivate
        // gets null.
        var participants = sync == null || colleagues == null ? null : await sync.TryGetCaseParticipantsAsync(caseId);
        var wasPrivate = CaseOwnership.IsPrivate(participants);
        // caseId is held in a local, so the transfer callback uses this case's id even if it runs
        // later. Without a sync service the callback reports Offline.
        var vm = new CaseTransferViewModel(Title, colleagues,
            (userId, keep) => sync == null
                ? Task.FromResult(CaseTransferOutcome.Offline)
                : sync.TryTransferCaseAsync(caseId, userId, keep), wasPrivate)
            { Confirm = ConfirmTransferAsync };
        var window = new CaseTransferWindow { DataContext = vm };
        await DesktopDialogs.ShowAsync(window);
        if (!vm.Transferred)
            return;
        TransferStatus = Localizer.T("Transfer_Done");
        // The case may leave this device either because the dialog says so or because the store no
        // longer holds it.
        var stillHere = !vm.RemovedFromDevice && await _store.Cases.GetAsync(caseId) != null;
        if (!stillHere)
        {
            // With the case gone, listeners and the app-wide change event are told and nothing is
            // reloaded for it.
            Changed?.Invoke();
            DesktopEvents.RaiseDataChanged();
            return;
        }
        // The case is still here, so ownership and delegations are reloaded to show the new owner.
        await LoadDelegationsAsync();
        Changed?.Invoke();
    }

    private static async Task<bool> ConfirmTransferAsync(string message)
    {
        // The dialog uses destructive styling, with transfer and cancel buttons.
        var dialog = new ConfirmWindow(Localizer.T("Transfer_Title"), message, Localizer.T("Transfer_Action"), Localizer.T("Common_Cancel"), destructive: true);
        (Avalonia.Application.Current as App)?.TrackDialogForLock(dialog);
        var owner = DesktopDialogs.ActiveOwner(dialog);
        // When no window can own the dialog, the transfer counts as not confirmed.
        if (owner == null)
            return false;
        return await dialog.ShowDialog<bool>(owner);
    }

    private async Task LoadMeasuresAsync()
    {
        _measures = (await _store.GetMeasuresForCaseAsync(_case.Id)).ToList();
        // Ended measures are every measure whose id is not in the active set, so each measure
        // lands in exactly one list.
        var activeRows = MeasureService.Active(_measures);
        var activeIds = activeRows.Select(m => m.Id).ToHashSet();
        var endedRows = MeasureService.Sorted(_measures.Where(m => !activeIds.Contains(m.Id)));
        ActiveMeasures.Clear();
        foreach (var m in activeRows)
            ActiveMeasures.Add(BuildMeasureCard(m));
        EndedMeasures.Clear();
        foreach (var m in endedRows)
            EndedMeasures.Add(BuildMeasureCard(m));
        NoActiveMeasures = ActiveMeasures.Count == 0;
        NoEndedMeasures = EndedMeasures.Count == 0;
        // NoMeasures checks the full list, while the two flags above check each section.
        NoMeasures = _measures.Count == 0;
    }

    private static MeasureCard BuildMeasureCard(CaseMeasure m)
    {
        // A default start date shows as empty. With only an end date the period reads " – "
        // followed by that end date.
        var from = m.StartDate == default ? "" : m.StartDate.ToString("dd.MM.yyyy");
        var toPart = m.EndDate?.ToString("dd.MM.yyyy") ?? "";
        var period = string.IsNullOrEmpty(toPart) ? from : $"{from} – {toPart}";
        // The cost bearer and provider lines stay empty when no name is set, so the card can leave
        // them out.
        var cost = string.IsNullOrWhiteSpace(m.CostBearerName)
            ? ""
            : string.Format(Localizer.T("Measures_CostBearerLine"), m.CostBearerName);
        var provider = string.IsNullOrWhiteSpace(m.ServiceProviderName)
            ? ""
            : string.Format(Localizer.T("Measures_ServiceProviderLine"), m.ServiceProviderName);
        return new MeasureCard(m.Id, m.Name, m.LegalBasis ?? "", GalneRen.Desktop.ViewModels.DomainLabels.MeasureStatus(m.Status),
            period, cost, provider);
    }

    [RelayCommand]
    private async Task NewMeasure()
    {
        var catalog = await _store.GetMeasureCatalogAsync();
        var institutions = await _store.GetInstitutionsAsync();
        // A null measure puts the editor in create mode.
        var editor = new MeasureEditorViewModel(_store, _case.Id, null, catalog, institutions);
        var window = new MeasureEditorWindow { DataContext = editor };
        await DesktopDialogs.ShowAsync(window);
        // The list is reloaded however the dialog was closed.
        await LoadMeasuresAsync();
    }

    [RelayCommand]
    private async Task EditMeasure(MeasureCard? row)
    {
        if (row == null)
            return;
        var measure = await _store.Measures.GetAsync(row.Id);
        // If the measure was removed after the card was built, nothing opens.
        if (measure == null)
            return;
        var catalog = await _store.GetMeasureCatalogAsync();
        var institutions = await _store.GetInstitutionsAsync();
        var editor = new MeasureEditorViewModel(_store, _case.Id, measure, catalog, institutions);
        var window = new MeasureEditorWindow { DataContext = editor };
        await DesktopDialogs.ShowAsync(window);
        await LoadMeasuresAsync();
    }

    [RelayCommand]
    private async Task DeleteMeasure(MeasureCard? row)
    {
        if (row == null)
            return;
        // The measure is deleted without a confirmation step, and the cards are rebuilt
        // afterwards.
        await _store.Measures.DeleteAsync(row.Id);
        await LoadMeasuresAsync();
    }

    [RelayCommand]
    private async Task OpenRates(MeasureCard? row)
    {
        // Rate agreements open only when the feature is licensed.
        if (row == null || !RateAgreementsLicensed)
            return;
        var agreements = await _store.GetRateAgreementsForMeasureAsync(row.Id);
        // The active agreement is preferred, then any agreement. With none, the editor opens with
        // no items.
        var agreement = agreements.FirstOrDefault(a => a.IsActive)
            ?? agreements.FirstOrDefault();
        var items = agreement == null
            ? Array.Empty<ServiceRateItem>()
            : await _store.GetRateItemsForAgreementAsync(agreement.Id);
        var referenced = items.Where(i => i.ActivityTypeId != null)
            .Select(i => i.ActivityTypeId!.Value).ToHashSet();
        var all = await ActivityTypeChoices.AllAsync(_store);
        // Inactive activity types are kept when existing rate items still refer to them, so those
        // items still show their type.
        var activities = all.Where(a => a.IsActive || referenced.Contains(a.Id)).ToList();
        var canManage = await BillingAccess.CanManageRatesAsync(_store);
        var canViewAmounts = await BillingAccess.CanViewAmountsAsync(_store);
        var basis = ManagedBillingBasis.For(await _store.GetSettingsAsync());
        // The access flags and the billing basis are read once here and passed to the editor.
        var editor = new RateAgreementEditorViewModel(_store, _case.Id, row.Id,
            agreement, items, activities, canManage, canViewAmounts, basis);
        var window = new RateAgreementEditorWindow { DataContext = editor };
        await DesktopDialogs.ShowAsync(window);
        await LoadMeasuresAsync();
    }

    private async Task LoadDocumentationsAsync()
    {
        var all = await _store.GetDocumentationsForCaseAsync(_case.Id);
        // The full list is cached, and ShowDocumentations filters and sorts it in memory.
        _documentations = all;
        ShowDocumentations();
    }

    private void ShowDocumentations()
    {
        // An empty or whitespace-only query matches every entry.
        var query = DocumentationQuery.Trim();
        var comparer = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreCase);
        var filtered = _documentations.Where(d =>
            query.Length == 0 ||
            DocumentationTitle(d).Contains(query, StringComparison.CurrentCultureIgnoreCase) ||
            Localizer.T("DocType_" + d.Type).Contains(query, StringComparison.CurrentCultureIgnoreCase) ||
            d.Date.ToString("dd.MM.yyyy").Contains(query, StringComparison.Ordinal) ||
            (d.Author?.Contains(query, StringComparison.CurrentCultureIgnoreCase) ?? false));
        // With no sort chosen, the list is ordered by reference date, newest first, with ties
        // broken by creation time.
        var ordered = (DocumentationSort?.Sort ?? CaseFileSort.ReferenceDate) switch
        {
            CaseFileSort.Created => filtered.OrderByDescending(d => d.CreatedAt),
            CaseFileSort.Modified => filtered.OrderByDescending(d => d.UpdatedAt),
            CaseFileSort.Name => filtered.OrderBy(DocumentationTitle, comparer).ThenByDescending(d => d.Date),
            CaseFileSort.DocumentType => filtered.OrderBy(d => Localizer.T("DocType_" + d.Type), comparer).ThenByDescending(d => d.Date),
            _ => filtered.OrderByDescending(d => d.Date).ThenByDescending(d => d.CreatedAt)
        };
        Documentations.Clear();
        foreach (var d in ordered)
        {
            // A single date is shown when the creation time is unknown or falls on the same local
            // day as the reference date. Otherwise both dates go into the localized format.
            var date = d.CreatedAt == default || DateOnly.FromDateTime(d.CreatedAt.LocalDateTime) == d.Date
                ? d.Date.ToString("dd.MM.yyyy")
                : string.Format(Localizer.T("Detail_DocumentationDateFormat"), d.Date.ToString("dd.MM.yyyy"), d.CreatedAt.LocalDateTime.ToString("dd.MM.yyyy"));
            Documentations.Add(new DocumentationRow(d.Id, DocumentationTitle(d), Localizer.T("DocType_" + d.Type), date));
        }
        // Both flags use the unfiltered count, so a query with no matches still counts as having
        // documentation.
        NoDocumentation = _documentations.Count == 0;
        HasDocumentations = _documentations.Count > 0;
    }

    [RelayCommand]
    private async Task NewDocumentation()
    {
        // Null documentation means a new entry. The editor also gets the blob store.
        var editor = new DocumentationEditorViewModel(_store, _docBlobs, _case.Id, null, null, null);
        var window = new DocumentationEditorWindow { DataContext = editor };
        await DesktopDialogs.ShowAsync(window);
        // Documentations and documents are both reloaded once the dialog closes.
        await LoadDocumentationsAsync();
        await LoadDocumentsAsync();
    }

    [RelayCommand]
    private async Task EditDocumentation(DocumentationRow? row)
    {
        if (row == null)
            return;
        var documentation = await _store.Documentations.GetAsync(row.Id);
        // An entry deleted in the meantime opens no editor.
        if (documentation == null)
            return;
        var editor = new DocumentationEditorViewModel(_store, _docBlobs, _case.Id, documentation, null, null);
        var window = new DocumentationEditorWindow { DataContext = editor };
        await DesktopDialogs.ShowAsync(window);
        await LoadDocumentationsAsync();
        await LoadDocumentsAsync();
    }
}
