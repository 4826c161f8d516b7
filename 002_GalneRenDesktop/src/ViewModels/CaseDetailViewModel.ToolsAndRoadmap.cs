/*
 * Opens the case's tool dialogs and builds its goal-and-review roadmap for the case detail page.
 * ActivateAsync re-reads the case from the store, refreshes the header labels and reloads every
 * section one after another. Each tool command checks its pro feature where it has one, builds a
 * dialog view model, shows it modally and then reloads the sections the dialog can change.
 * LoadRoadmapAsync caches goals and reviews in _goals and _reviews; the goal editor and DeleteGoal
 * work from those cached lists, so every goal and review command reloads the roadmap after its
 * dialog closes. Optional services are looked up on each use: a missing scan service or
 * cover-sheet exporter makes the command return, and a missing clock falls back to the system
 * clock.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using GalneRen.App.Services;
using GalneRen.Client.Core;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Ai;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using Markdown.Avalonia;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Detail page of one case: its details, persons, appointments and linked work time.</summary>
public sealed partial class CaseDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Returns null both when no signature blob store is registered and when the read throws any
    /// exception, so callers cannot tell a missing signature from a failed read; the read is
    /// started without a cancellation token.
    /// </summary>
    private static async Task<byte[]?> ReadSignatureAsync(string blobName)
    {
        var blobs = OptionalService<ISignatureBlobStore>();
        if (blobs is null) return null;
        try
        {
            return await blobs.ReadAsync(blobName, default);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The case is re-read first so that every label below reflects what was last saved; if the
    /// store returns null, the previously held case is kept.
    /// </summary>
    public async Task ActivateAsync()
    {
        // Pick up licence changes made elsewhere (the licence window) while this case is open.
        RateAgreementsLicensed = OptionalService<IFeatureGate>()?.IsEnabled(GalneRen.Licensing.Contracts.LicenseFeature.DocumentationRateAgreements) == true;
        Case? fresh = await _store.Cases.GetAsync(_case.Id);
        if (fresh is not null) _case = fresh;
        // Without an alias, the title is the first eight characters of the case id's string form,
        // which is the leading block of hex digits of the Guid.
        Title = string.IsNullOrWhiteSpace(_case.Alias) ? _case.Id.ToString()[..8] : _case.Alias!;
        // Takes the first character after trimming and upper-cases it, so an alias "mira" gives
        // the initial "M".
        Initial = string.IsNullOrWhiteSpace(Title) ? "?" : Title.Trim()[..1].ToUpperInvariant();
        HelpTypeLabel = DomainLabels.Help(_case.HelpType);
        StatusLabel = DomainLabels.Status(_case.Status);
        FileNumberLabel = string.IsNullOrWhiteSpace(_case.FileNumber) ? "" : string.Format(Localizer.T("Detail_FileNumber"), _case.FileNumber);
        StartLabel = string.Format(Localizer.T("Detail_Since"), _case.StartDate.ToString("dd.MM.yyyy"));
        Address = _case.Address ?? "";
        KeyInformation = _case.KeyInformation ?? "";
        Accent = ParseBrush(_case.ColorHex);
        // The sections load strictly one after another, each awaited before the next starts.
        await LoadPersonsAsync();
        await LoadAppointmentsAsync();
        await LoadTasksAsync();
        await LoadMediaAsync();
        await LoadAudioAsync();
        await LoadDocumentsAsync();
        await LoadDocumentationsAsync();
        await LoadMeasuresAsync();
        await LoadRoadmapAsync();
        await LoadDelegationsAsync();
        await LoadCaseDeadlinesAsync();
        // The badges are shown while the report assistant is not enabled.
        ShowProBadges = !DesktopProGate.IsEnabled(ProFeature.ReportAssistant);
    }

    /// <summary>Opens the case editor on this case; the detail and the list follow what was saved.</summary>
    [RelayCommand]
    private async Task EditCurrentCase()
    {
        // The editor gets the case as currently held; afterwards ActivateAsync re-reads it from
        // the store whether the dialog saved or was cancelled, and Changed lets the case list
        // follow.
        var editor = new CaseEditorViewModel(_store, _case);
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.CaseEditorWindow { DataContext = editor });
        await ActivateAsync();
        Changed?.Invoke();
    }

    /// <summary>
    /// Clearing first keeps repeated activations from stacking duplicate rows; alerts are evaluated
    /// for this one case against today's date.
    /// </summary>
    private async Task LoadCaseDeadlinesAsync()
    {
        CaseDeadlines.Clear();
        var clock = OptionalService<IClock>() ?? new GalneRen.Infrastructure.Time.SystemClock();
        foreach (var alert in await DeadlineRow.EvaluateAsync(_store, new[] { _case }, clock.Today))
            CaseDeadlines.Add(DeadlineRow.From(alert));
        HasCaseDeadlines = CaseDeadlines.Count > 0;
    }

    /// <summary>
    /// Resolved again on every access, falling back to a fresh system clock when no IClock is
    /// registered.
    /// </summary>
    private IClock ToolClock => OptionalService<IClock>() ?? new GalneRen.Infrastructure.Time.SystemClock();

    /// <summary>AI tools run only when the entitlement opens them and the local model is switched on.</summary>
    private static bool AiEntitled =>
        DesktopProGate.IsEnabled(ProFeature.AiAssistant)
        && (OptionalService<GalneRen.App.Services.AppState>()?.Settings.LocalAiEnabled ?? true);

    /// <summary>Child-protection initial assessment; a saved record is opened afterwards.</summary>
    [RelayCommand]
    private async Task OpenChildProtection()
    {
        // No pro check guards this tool. If the assessment reports a saved documentation id, that
        // entry opens in the editor before tasks and documentations are reloaded.
        var vm = new ChildProtectionViewModel(_store, ToolClock, _case.Id);
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.ChildProtectionWindow { DataContext = vm });
        if (vm.SavedDocumentationId is { } docId) await OpenDocumentationByIdAsync(docId);
        await LoadTasksAsync();
        await LoadDocumentationsAsync();
    }

    [RelayCommand]
    private async Task OpenDevelopmentReport()
    {
        // When the entitlement check fails, nothing opens.
        if (!await DesktopProGate.EnsureAsync(ProFeature.ReportAssistant)) return;
        // The text generator may be null; AiEntitled is passed separately so the dialog knows
        // whether AI drafting is allowed.
        var vm = new DevelopmentReportViewModel(_store, ToolClock, _case.Id,
            OptionalService<ILocalTextGenerator>(), AiEntitled);
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.DevelopmentReportWindow { DataContext = vm });
        if (vm.CreatedDocumentationId is { } docId) await OpenDocumentationByIdAsync(docId);
        await LoadDocumentationsAsync();
    }

    /// <summary>Opens one documentation entry by id — used to reopen an entry just created by a report or assessment.</summary>
    private async Task OpenDocumentationByIdAsync(Guid docId)
    {
        // An entry that no longer exists is skipped silently.
        var doc = await _store.Documentations.GetAsync(docId);
        if (doc is null) return;
        var vm = new DocumentationEditorViewModel(_store, _docBlobs, _case.Id, doc, null, null);
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.DocumentationEditorWindow { DataContext = vm });
        // Both lists are refreshed after the editor closes, whatever it did.
        await LoadDocumentationsAsync();
        await LoadDocumentsAsync();
    }

    /// <summary>Family map of the case; offers the cover sheet when an exporter is available.</summary>
    [RelayCommand]
    private async Task OpenFamilyMap()
    {
        if (!await DesktopProGate.EnsureAsync(ProFeature.FamilyMap)) return;
        var vm = new FamilyMapViewModel(_store, ToolClock, _case.Id);
        // The cover-sheet callback is wired only when an exporter exists; ShowCoverSheetAsync fits
        // the callback directly, so the family map chooses whether the sheet is pseudonymised.
        if (OptionalService<GalneRen.Core.Abstractions.Export.ICaseCoverSheetExporter>() is not null)
            vm.OpenCoverSheet = ShowCoverSheetAsync;
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.FamilyMapWindow { DataContext = vm });
    }

    /// <summary>Files picked images of the case's correspondence into the case file.</summary>
    [RelayCommand]
    private async Task ScanImagesAsync()
    {
        var scanService = OptionalService<GalneRen.Core.Abstractions.Export.ICaseFileScanService>();
        // Without a scan service the command does nothing; CanScan exposes the same check to the
        // view.
        if (scanService is null) return;
        var clock = OptionalService<IClock>() ?? new GalneRen.Infrastructure.Time.SystemClock();
        // The suggested document name embeds today's date in the current culture's short format.
        var defaultName = GalneRen.Core.Localization.CoreStrings.Format(
            "CaseFile_ScanDefaultName", clock.Today.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
        var vm = new CaseFileScanViewModel(scanService, _case.Id, defaultName)
        {
            PickImages = PickScanImagesAsync,
            CreatePreview = CreateScanPreview,
            ImageProcessor = OptionalService<GalneRen.Core.Abstractions.Export.IScanImageProcessor>(),
        };
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.CaseFileScanWindow { DataContext = vm });
        // Only a completed scan (non-null Result) triggers the reload, the document sync and the
        // Changed notification.
        if (vm.Result is not null)
        {
            await LoadDocumentsAsync();
            TriggerDocumentSync();
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Preview width in pixels for picked scan images.
    /// </summary>
    private const int thumbnailWidth = 240;

    private static IImage CreateScanPreview(byte[] data)
    {
        using var stream = new MemoryStream(data);
        // The whole image is decoded from memory, scaled to the thumbnail width; the stream is
        // disposed once decoding returns.
        return Bitmap.DecodeToWidth(stream, thumbnailWidth, BitmapInterpolationMode.HighQuality);
    }

    private static async Task<IReadOnlyList<ScanPickedFile>> PickScanImagesAsync()
    {
        var owner = DesktopDialogs.ActiveOwner();
        // With no active owner window the picker is not shown and an empty list is returned; a
        // cancelled picker also leaves the loop below with nothing to read.
        if (owner is null) return [];
        var files = await owner.StorageProvider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter =
            [
                new Avalonia.Platform.Storage.FilePickerFileType(GalneRen.Desktop.Localization.Localizer.T("Scan_ImagesFilter"))
                    { Patterns = ["*.jpg", "*.jpeg", "*.png", "*.heic", "*.heif"] },
            ],
        });
        var result = new List<ScanPickedFile>();
        // Each file is read fully into memory; a file that fails is recorded under "Scan.Pick" and
        // skipped, so the others are still returned.
        foreach (var file in files)
        {
            try
            {
                await using var stream = await file.OpenReadAsync();
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                result.Add(new ScanPickedFile(file.Name, buffer.ToArray()));
            }
            catch (Exception error) { DesktopDiagnostics.Record(error, "Scan.Pick"); }
        }
        return result;
    }

    /// <summary>
    /// Re-evaluated on every read, so it follows the service registration at that moment.
    /// </summary>
    public bool CanScan => OptionalService<GalneRen.Core.Abstractions.Export.ICaseFileScanService>() is not null;

    /// <summary>Opens the case cover sheet without pseudonymisation.</summary>
    [RelayCommand]
    private Task OpenCoverSheet() => ShowCoverSheetAsync(pseudonymize: false);

    /// <summary>
    /// Also serves as the family map's callback, which passes its own pseudonymize flag.
    /// </summary>
    private async Task ShowCoverSheetAsync(bool pseudonymize)
    {
        var exporter = OptionalService<GalneRen.Core.Abstractions.Export.ICaseCoverSheetExporter>();
        if (exporter is null) return;
        var vm = new CaseCoverSheetExportViewModel(exporter, _case.Id, pseudonymize);
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.CaseCoverSheetWindow { DataContext = vm });
        if (vm.FiledInCaseFile)
        {
            // The filed sheet is one of the case documents now — show it (and sync it).
            await LoadDocumentsAsync();
            TriggerDocumentSync();
        }
    }

    /// <summary>Easy-language summary of the case, drafted by the local text generator when entitled.</summary>
    [RelayCommand]
    private async Task OpenEasyLanguage()
    {
        // The generator and AiEntitled are handed over as in the development report, so the
        // summary can be written without AI when not entitled.
        if (!await DesktopProGate.EnsureAsync(ProFeature.EasyLanguage)) return;
        var vm = new EasyLanguageViewModel(_store, ToolClock, _case.Id, OptionalService<ILocalTextGenerator>(), AiEntitled);
        await vm.LoadAsync();
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.EasyLanguageWindow { DataContext = vm });
    }

    /// <summary>Anonymised case vignette, built with the pseudonymisation service.</summary>
    [RelayCommand]
    private async Task OpenVignette()
    {
        if (!await DesktopProGate.EnsureAsync(ProFeature.CaseVignette)) return;
        // The pseudonymisation service is passed as found and may be null.
        var vm = new CaseVignetteViewModel(_store, ToolClock, _case.Id, OptionalService<IPseudonymizationService>());
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.CaseVignetteWindow { DataContext = vm });
    }

    // ---------------------------------------------------------------- roadmap: goals & reviews

    /// <summary>Loads goals, reviews, appointments and work time of the case and builds the roadmap together with
    /// the goal and review rows.</summary>
    public async Task LoadRoadmapAsync()
    {
        // These cached lists feed the goal editor and DeleteGoal until the next load.
        _goals = (await _store.GetGoalsForCaseAsync(_case.Id)).ToList();
        _reviews = (await _store.GetReviewsForCaseAsync(_case.Id)).ToList();
        var appointments = await _store.GetAppointmentsForCaseAsync(_case.Id);
        var entries = await _store.GetWorkTimeForCaseAsync(_case.Id);
        var types = await GalneRen.Core.Services.ActivityTypeChoices.AllAsync(_store);
        var activities = types.ToDictionary(a => a.Id);
        var activityRows = entries.Select(e =>
        {
            // Entries without an activity type look up Guid.Empty, which normally finds nothing,
            // so the row gets null for both display name and technical code.
            activities.TryGetValue(e.ActivityTypeId ?? System.Guid.Empty, out var type);
            return ActivityReportBuilder.FromEntry(e, type?.DisplayName, type?.TechnicalCode,
                _case.Alias, null, null, false);
        }).ToList();
        // Falls back to the local machine date when no clock is registered.
        var today = OptionalService<IClock>()?.Today ?? System.DateOnly.FromDateTime(System.DateTime.Today);
        var map = RoadmapBuilder.Build(_case, _goals, _reviews, appointments, activityRows, today);
        // A roadmap counts as present if any one part exists: no goals and no checkpoints but 90
        // minutes of work time still shows it.
        HasRoadmap = map.Goals.Count > 0 || map.Checkpoints.Count > 0 || map.TotalMinutes > 0;
        Roadmap = map;
        RoadmapSummary = string.Format(Localizer.T("Roadmap_Summary"), map.Goals.Count, map.Checkpoints.Count,
            ActivityReportDocument.Hours(map.TotalMinutes));

        // Die Zielreihe, in der Reihenfolge der Karte — Vorgänger als Titel, nicht als Pfeilmarkup.
        var ordered = RoadmapBuilder.OrderGoals(_goals);
        // Goal ids must be unique here, since ToDictionary throws on a duplicate key.
        var byId = _goals.ToDictionary(g => g.Id);
        Goals.Clear();
        foreach (var goal in ordered)
        {
            var g = byId[goal.Id];
            // A goal with a target date shows "start → target" as dd.MM.yyyy; without one, the
            // period ends in an open arrow.
            var period = g.TargetDate is { } d
                ? $"{g.StartDate:dd.MM.yyyy} → {d:dd.MM.yyyy}"
                : $"{g.StartDate:dd.MM.yyyy} →";
            // Stays empty when there is no predecessor or when it is not among the loaded goals.
            var predecessorTitle = g.PredecessorGoalId is { } pid && byId.TryGetValue(pid, out var prev) ? prev.Title : "";
            var reviewTitle = g.ReviewId is { } rid
                ? _reviews.FirstOrDefault(r => r.Id == rid)?.Title ?? ""
                : "";
            // Status labels are looked up by the enum's integer value, so a status with value 2
            // uses the key "GoalStatus_2"; review kinds and statuses below follow the same
            // pattern.
            Goals.Add(new GoalRow(g.Id, g.Title, g.Description ?? "", period,
                Localizer.T("GoalStatus_" + (int)g.Status),
                RoadmapLayout.StatusColor(g.Status),
                predecessorTitle,
                reviewTitle,
                g.AchievedDate is { } a ? string.Format(Localizer.T("Goals_AchievedOn"), a.ToString("dd.MM.yyyy")) : ""));
        }

        NoGoals = Goals.Count == 0;
        Reviews.Clear();
        // Review rows come from the map's checkpoints, which can include calendar entries; for
        // those no review is found, so the summary is empty and no next date is added.
        foreach (var cp in map.Checkpoints)
        {
            var review = _reviews.FirstOrDefault(r => r.Id == cp.Id);
            var details = new List<string>
            {
                Localizer.T("ReviewKind_" + (int)cp.Kind),
                Localizer.T("ReviewStatus_" + (int)cp.Status),
            };
            if (cp.FromCalendar) details.Add(Localizer.T("Reviews_FromCalendar"));
            if (review?.NextReviewDate is { } next) details.Add($"{Localizer.T("Reviews_NextDate")}: {next:dd.MM.yyyy}");
            // Details are joined with " · "; calendar checkpoints are marked not editable, which
            // EditReview checks.
            Reviews.Add(new ReviewRow(cp.Id, cp.Date.ToString("dd.MM.yyyy"), cp.Title,
                string.Join(" · ", details), review?.Summary ?? "",
                RoadmapLayout.CheckpointColor(cp.Status),
                IsEditable: !cp.FromCalendar));
        }
        NoReviews = Reviews.Count == 0;
    }

    [RelayCommand]
    private async Task NewGoal()
    {
        // The new goal only carries the case id; the cached goals and reviews go to the editor
        // together with it.
        var editor = new GoalEditorViewModel(_store, new Goal { CaseId = _case.Id }, true, _goals, _reviews);
        await editor.InitializeAsync();
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.GoalEditorWindow { DataContext = editor });
        await LoadRoadmapAsync();
    }

    [RelayCommand]
    private async Task EditGoal(GoalRow? row)
    {
        if (row is null) return;
        // The goal is re-read from the store rather than built from the row; if it no longer
        // exists, the command stops.
        var goal = await _store.Goals.GetAsync(row.Id);
        if (goal is null) return;
        var editor = new GoalEditorViewModel(_store, goal, false, _goals, _reviews);
        await editor.InitializeAsync();
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.GoalEditorWindow { DataContext = editor });
        await LoadRoadmapAsync();
    }

    [RelayCommand]
    private async Task DeleteGoal(GoalRow? row)
    {
        if (row is null) return;
        // Nothing is deleted unless the user confirms; steps go first, then successors are
        // detached, then the goal itself.
        if (!await ConfirmDeleteAsync(Localizer.T("Goals_ConfirmDelete"))) return;
        // Die Zielschritte mit dem Ziel entfernen.
        foreach (var step in await _store.GetStepsForGoalAsync(row.Id))
            await _store.GoalSteps.DeleteAsync(step.Id);
        // Nachfolger werden frei statt verwaist.
        foreach (var other in _goals.Where(g => g.PredecessorGoalId == row.Id))
        {
            // Successors are found in the cached _goals, that is, as of the last roadmap load.
            other.PredecessorGoalId = null;
            await _store.Goals.UpsertAsync(other);
        }
        await _store.Goals.DeleteAsync(row.Id);
        await LoadRoadmapAsync();
    }

    [RelayCommand]
    private async Task NewReview()
    {
        // The case's current appointments are loaded fresh for the editor; no existing review is
        // passed, so the editor starts empty.
        var appointments = await _store.GetAppointmentsForCaseAsync(_case.Id);
        var vm = new HelpPlanReviewEditorViewModel(_store, _case.Id, null, appointments);
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.HelpPlanReviewEditorWindow { DataContext = vm });
        await LoadRoadmapAsync();
    }

    [RelayCommand]
    private async Task EditReview(ReviewRow? row)
    {
        // Rows without a stored review (calendar checkpoints) and missing rows are ignored.
        if (row is null || !row.IsEditable) return;
        var review = await _store.HelpPlanReviews.GetAsync(row.Id);
        if (review is null) return;
        var appointments = await _store.GetAppointmentsForCaseAsync(_case.Id);
        var vm = new HelpPlanReviewEditorViewModel(_store, _case.Id, review, appointments);
        await DesktopDialogs.ShowAsync(new GalneRen.Desktop.Views.HelpPlanReviewEditorWindow { DataContext = vm });
        await LoadRoadmapAsync();
    }
}
