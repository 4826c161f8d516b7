/*
 * Backs the dialog that edits one work time entry: case, activity, measure, date, minutes or
 * start/end times, contact mode, note and activity phrases, plus signature, lock and trip details.
 * The constructor copies the entity into form fields and takes a snapshot. InitializeAsync must
 * then run to load measures, the rate preview, the lock state, the signature detail and the trip.
 * Index-change handlers reload the case's measures and re-resolve the rate item. Save, signature
 * and delete commands go through PersistAsync, which validates, checks the lock, writes the form
 * back into the same entity and compares it with the snapshot to decide whether a signature is
 * revoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Security;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Core.Services.Travel;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Manual or timer-based work time: case, activity, date, minutes, note. The measure is chosen
/// automatically, but switchable afterwards.</summary>
public sealed partial class TimeEditorViewModel : ViewModelBase, IEditorDialog
{
    /// <summary>
    /// Shared by every load and write in this view model; the lock and signature services are built
    /// on the same store.
    /// </summary>
    private readonly IDataStore _store;
    /// <summary>
    /// The one entity instance the form edits; PersistAsync and ReloadSignatureAsync change its
    /// fields in place, so the reference never changes.
    /// </summary>
    private readonly WorkTimeEntry _entity;
    /// <summary>
    /// Last stored state of the entity, compared by SignatureGuard.ApplyOnEdit; it is taken again
    /// after each successful persist and each signature action.
    /// </summary>
    private WorkTimeEntry _original;
    /// <summary>
    /// Index 0 is the "no case" entry, which is why SelectedCaseId maps CaseIndex 0 to null.
    /// </summary>
    private readonly List<CaseOption> _cases;
    /// <summary>
    /// Only active activities, in display order; ActivityIndex and ActivityOptions both index this
    /// list, and its index 0 is a real activity.
    /// </summary>
    private readonly List<ActivityType> _activities;
    private readonly TimeEntryLockService _locks;
    private readonly ClientSignatureService _signatures;
    /// <summary>
    /// When null, no entry counts as foreign, because _isForeign needs both an owner and a current
    /// user.
    /// </summary>
    private readonly Guid? _currentUserId;
    /// <summary>
    /// True for a null entry or a draft, and cleared after the first successful persist; it selects
    /// the transactional insert instead of the plain upsert.
    /// </summary>
    private bool _isNew;
    // The contact mode follows the activity once, until it's changed manually (ADR 0043).
    private bool _contactModeManual;
    /// <summary>
    /// Set only while ApplyContactDefault assigns ContactModeIndex, so OnContactModeIndexChanged
    /// does not treat that assignment as a manual choice.
    /// </summary>
    private bool _applyingContactDefault;
    /// <summary>
    /// Non-null only while the stopwatch runs; ToggleTimer, Cancel, Save and Delete stop it.
    /// </summary>
    private DispatcherTimer _timer;
    private DateTime _timerStart;

    [ObservableProperty] private int _caseIndex;
    [ObservableProperty] private int _activityIndex;
    /// <summary>
    /// 0 means "no measure"; any higher value n points at _measures[n - 1], matching the
    /// placeholder that MeasureNames puts first.
    /// </summary>
    [ObservableProperty] private int _measureIndex;
    [ObservableProperty] private bool _useTimes;
    [ObservableProperty] private bool _timerRunning;
    /// <summary>
    /// Used as the numeric ContactMode value, so the order of ContactModeOptions must match the
    /// enum.
    /// </summary>
    [ObservableProperty] private int _contactModeIndex;
    [ObservableProperty] private bool _isSigned;
    [ObservableProperty] private bool _isDeclined;
    [ObservableProperty] private bool _isUnsigned;
    [ObservableProperty] private bool _isLocked;
    [ObservableProperty] private bool _canDelete;
    [ObservableProperty] private bool _isForeign;
    [ObservableProperty] private Bitmap _signatureImage;
    [ObservableProperty] private bool _signatureIntegrityOk;
    [ObservableProperty] private bool _signatureIntegrityFailed;
    [ObservableProperty] private bool _hasTrip;
    [ObservableProperty] private bool _hasTripRoute;
    [ObservableProperty] private IReadOnlyList<TrackPoint> _tripRoute;

    /// <summary>
    /// Active measures of the selected case, or empty when no case is selected; ReloadMeasuresAsync
    /// replaces the list on each case change.
    /// </summary>
    private List<CaseMeasure> _measures;
    /// <summary>
    /// Always starts with the "no measure" placeholder, one element longer than _measures.
    /// </summary>
    [ObservableProperty] private string[] _measureNames;
    [ObservableProperty] private DateTimeOffset? _date;
    /// <summary>
    /// Kept as text for the input box; ComputeMinutes and the timer parse it with int.TryParse, and
    /// unparsable text counts as 0.
    /// </summary>
    [ObservableProperty] private string _minutes;
    [ObservableProperty] private TimeSpan? _startTime;
    [ObservableProperty] private TimeSpan? _endTime;
    [ObservableProperty] private string _timerDisplay;
    [ObservableProperty] private string _rateInfo;
    [ObservableProperty] private string _note;
    [ObservableProperty] private string _error;
    [ObservableProperty] private string _activityDescription;
    [ObservableProperty] private string _signatureStateText;
    [ObservableProperty] private string _signatureDetail;
    [ObservableProperty] private bool _isEditable;
    [ObservableProperty] private string _lockBanner;
    [ObservableProperty] private string _signatureRemovedHint;
    [ObservableProperty] private string _signatureRoleText;
    [ObservableProperty] private string _signatureSummaryText;
    [ObservableProperty] private string _signatureIntegrityText;
    [ObservableProperty] private string _tripSummary;
    [ObservableProperty] private string _tripDestination;
    [ObservableProperty] private string _tripRouteText;

    // ADR 0043: dropdowns are translated, stored values stay untranslated.
    public string HeaderText { get; }
    /// <summary>
    /// Parallel to _cases, so CaseIndex addresses both lists alike.
    /// </summary>
    public string[] CaseNames { get; }
    public string[] ActivityOptions { get; }
    /// <summary>
    /// Three entries, one for each contact mode value 0 to 2, the same range PersistAsync clamps
    /// to.
    /// </summary>
    public string[] ContactModeOptions { get; }
    /// <summary>Without work types the timekeeping has no activity to hang it on.</summary>
    public bool HasActivities => _activities.Count > 0;

    /// <summary>
    /// Raised by Cancel, Save and Delete; the owning window is expected to close on it.
    /// </summary>
    public event Action RequestClose;

    /// <summary>
    /// Opens <paramref name="entry"/>, or a new entry when it is null. A draft (built from an
    /// appointment, not yet stored) is edited like a new entry. <paramref name="cases"/> start
    /// with the "no case" entry; <paramref name="currentUserId"/> marks whose entries are one's
    /// own, so a colleague's entry opens read-only.
    /// </summary>
    public TimeEditorViewModel(IDataStore store, List<CaseOption> cases, IEnumerable<ActivityType> activities,
        WorkTimeEntry entry, Guid? currentUserId, bool asDraft = false, string titleOverride = null)
    {
        _store = store;
        _cases = cases;
        // The list is filtered and sorted before the index lookups below, so the stored activity
        // is searched in the same list the dropdown shows.
        _activities = SortedActivities(activities);
        _isNew = entry is null || asDraft;
        // A brand-new entry starts on today's date; its Id comes from the entity type itself.
        _entity = entry ?? new WorkTimeEntry { Date = DateOnly.FromDateTime(DateTime.Today) };
        // Taken before any form input, so the first persist compares against the entry as it was
        // loaded.
        _original = Snapshot(_entity);
        _currentUserId = currentUserId;
        // Requires the application's service provider to exist when the dialog is built.
        var clock = App.Services!.GetRequiredService<IClock>();
        _locks = new TimeEntryLockService(store);
        _signatures = new ClientSignatureService(store, clock);
        _measures = new List<CaseMeasure>();
        HeaderText = titleOverride ?? Localizer.T(_isNew ? "Editor_NewTime" : "Editor_EditTime");
        CaseNames = cases.Select(c => c.Name).ToArray();
        ActivityOptions = _activities.Select(DomainLabels.Activity).ToArray();
        ContactModeOptions = [Localizer.T("ContactMode_0"), Localizer.T("ContactMode_1"), Localizer.T("ContactMode_2")];
        // Placeholder only until InitializeAsync loads the case's measures.
        _measureNames = [Localizer.T("Time_NoMeasure")];

        // FindIndex yields -1 for a case id missing from the list, and Math.Max turns that into 0,
        // so such an entry opens with "no case".
        _caseIndex = _entity.CaseId is { } caseId ? Math.Max(0, cases.FindIndex(c => c.Id == caseId)) : 0;
        // An unknown activity id also falls back to index 0, which here is the first real activity
        // rather than an empty choice.
        _activityIndex = _entity.ActivityTypeId is { } typeId ? Math.Max(0, _activities.FindIndex(a => a.Id == typeId)) : 0;
        _contactModeIndex = (int)_entity.ContactMode;
        // Any passed entry, drafts included, keeps its stored contact mode as a deliberate choice;
        // only a fresh entry follows the activity default.
        _contactModeManual = entry is not null;
        _date = EditorHelpers.ToDto(_entity.Date);
        // Zero minutes shows an empty box instead of "0".
        _minutes = _entity.Minutes > 0 ? _entity.Minutes.ToString() : "";
        // The times mode is on only when both times are stored; one time alone is ignored.
        _useTimes = _entity.StartTime is not null && _entity.EndTime is not null;
        _startTime = _entity.StartTime?.ToTimeSpan();
        _endTime = _entity.EndTime?.ToTimeSpan();
        _note = _entity.Note ?? "";
        _activityDescription = _entity.ActivityDescription ?? "";
        _isForeign = _entity.OwnerUserId is { } owner && currentUserId is { } me && owner != me;
        _isEditable = !_isForeign;
        // These strings start empty instead of null, since code such as SaveAsync reads
        // SignatureRemovedHint.Length.
        _timerDisplay = _rateInfo = _error = _lockBanner = _signatureRemovedHint = "";
        _signatureStateText = _signatureDetail = _signatureRoleText = _signatureSummaryText = _signatureIntegrityText = "";
        _tripSummary = _tripDestination = _tripRouteText = "";
        // Only a fresh entry (entry null) gets the activity-based contact mode; drafts keep the
        // mode they carry.
        if (_isNew && entry is null) ApplyContactDefault();
        // Sets the state flags at once; the slower signature detail waits for InitializeAsync.
        RefreshSignatureState();
    }

    /// <summary>A signature can be collected for an entry that may be edited and has a case.</summary>
    public bool CanSign => IsEditable && SelectedCaseId is not null;

    // Snapshot without the navigation properties (the store rejects them), so "unchanged" works.
    private static WorkTimeEntry Snapshot(WorkTimeEntry e) => SignatureGuard.Snapshot(e);

    public Guid EntityId => _entity.Id;

    /// <summary>Signature facts for the detail view: error "Rejected" instead of "Unsigned",
    /// and role/summary/image/integrity for a completed signature.</summary>
    public bool HasSignatureImage => SignatureImage is not null;
    /// <summary>
    /// Recomputed from SignatureSummaryText; its change is announced by
    /// OnSignatureSummaryTextChanged.
    /// </summary>
    public bool HasSignatureSummary => !string.IsNullOrWhiteSpace(SignatureSummaryText);

    /// <summary>
    /// When set, it replaces the file lookup in LoadSignatureBytesAsync as the source of the
    /// signature image bytes.
    /// </summary>
    public Func<ClientSignature, Task<byte[]>> SignatureImageLoader { get; set; }

    /// <summary>
    /// The order matters: measures must be loaded before MeasureIndex is set, the rate preview
    /// needs the measure, and CanDelete needs the lock result.
    /// </summary>
    public async Task InitializeAsync()
    {
        await ReloadMeasuresAsync();
        // An existing measure id is looked up with an offset of one; an id no longer active gives
        // -1 + 1 = 0, "no measure". An existing entry without a measure keeps index 0.
        if (_isNew && _entity.MeasureId is null) { SelectAutoMeasure(); }
        else if (_entity.MeasureId is { } mid) { MeasureIndex = Math.Max(0, _measures.FindIndex(m => m.Id == mid) + 1); }
        await UpdateRatePreviewAsync();
        await RefreshLockAsync();
        await RefreshSignatureDetailAsync();
        await LoadTripAsync();
        // A new, locked or foreign entry offers no delete.
        CanDelete = !_isNew && !IsLocked && !IsForeign;
    }

    private async Task LoadTripAsync()
    {
        // Without a TripId the store is not queried and the trip section stays hidden.
        Trip trip = _entity.TripId is { } id ? await _store.Trips.GetAsync(id) : null;
        HasTrip = trip is not null;
        if (trip is null) { return; }
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        string km = trip.Kilometers.ToString("0.0", culture);
        int minutes = trip.DurationMinutes ?? 0;
        // 135 minutes shows as "2 h 15 min" and 45 as "45 min"; a missing duration counts as 0
        // min.
        string duration = minutes >= 60 ? $"{minutes / 60} h {minutes % 60} min" : $"{minutes} min";
        // The summary with clock times is used only when both start and end are known; otherwise
        // the shorter format is used.
        TripSummary = trip.StartedAt is { } start && trip.EndedAt is { } end
            ? string.Format(culture, Localizer.T("Trip_Summary"), km, duration,
                start.ToLocalTime().ToString("t", culture), end.ToLocalTime().ToString("t", culture))
            : string.Format(culture, Localizer.T("Trip_SummaryNoTimes"), km, duration);
        TripDestination = string.IsNullOrWhiteSpace(trip.Destination)
            ? ""
            : string.Format(culture, Localizer.T("Trip_Destination"), trip.Destination);
        // The stored track is decoded into points; an empty result shows the "no route" text
        // instead of a point count.
        IReadOnlyList<TrackPoint> route = TrackCodec.Decode(trip.Track);
        TripRoute = route;
        HasTripRoute = route.Count > 0;
        TripRouteText = HasTripRoute ? string.Format(culture, Localizer.T("Trip_RoutePoints"), route.Count) : Localizer.T("Trip_NoRoute");
    }

    private async Task RefreshLockAsync()
    {
        // A new entry cannot lie in a closed period yet, so it is always editable here;
        // PersistAsync checks the lock for the chosen date and case.
        if (_isNew) { IsLocked = false; IsEditable = true; return; }
        var lockInfo = await _locks.FindLockAsync(_entity);
        IsLocked = lockInfo is not null;
        // A colleague's entry is read-only on the client (ADR 0058/0063) — through and through like
        // "saved": fields, signature, import rejection and deletion.
        IsEditable = lockInfo is null && !IsForeign;
        // The banner shows the local closing date and who closed the period, with a fallback text
        // when no name is stored.
        LockBanner = lockInfo is null
            ? ""
            : string.Format(Localizer.T("Time_LockedBanner"),
                lockInfo.ClosedAt.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture),
                string.IsNullOrWhiteSpace(lockInfo.ClosedByName) ? Localizer.T("Time_LockedUnknown") : lockInfo.ClosedByName);
        // CanSign is computed from IsEditable, so the binding must be told about it by hand.
        OnPropertyChanged(nameof(CanSign));
    }

    /// <summary>Signature status per case: shown only while the entry carries a signature.</summary>
    private void RefreshSignatureState()
    {
        // Each flag mirrors one stored state; the state text key is built from the enum's numeric
        // value.
        IsSigned = _entity.SignatureState == SignatureState.Signed;
        IsDeclined = _entity.SignatureState == SignatureState.Declined;
        IsUnsigned = _entity.SignatureState == SignatureState.NotSigned;
        SignatureStateText = Localizer.T("Signature_State_" + (int)_entity.SignatureState);
        // Details belong only to a signed entry; any other state wipes them.
        if (!IsSigned) { ClearSignatureDetail(); }
    }

    /// <summary>
    /// Resets every detail field, including both integrity flags and the image, so no value from an
    /// earlier signature remains.
    /// </summary>
    private void ClearSignatureDetail()
    {
        SignatureDetail = "";
        SignatureRoleText = "";
        SignatureSummaryText = "";
        SignatureIntegrityText = "";
        SignatureIntegrityOk = false;
        SignatureIntegrityFailed = false;
        SignatureImage = null;
    }

    private async Task RefreshSignatureDetailAsync()
    {
        Guid signatureId;
        // Details need both the Signed state and a signature id; otherwise the detail fields are
        // cleared.
        if (_entity.SignatureState == SignatureState.Signed && _entity.SignatureId is { } id) { signatureId = id; }
        else { ClearSignatureDetail(); return; }
        ClientSignature signature = await _store.ClientSignatures.GetAsync(signatureId);
        // A signature id whose record is not in the store also shows no details.
        if (signature is null) { ClearSignatureDetail(); return; }

        SignatureDetail = string.Format(Localizer.T("Signature_SignedBy"), signature.SignerName,
            signature.SignedAt.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture));
        SignatureRoleText = signature.SignerRole is { } role
            ? string.Format(Localizer.T("Signature_Role"), Localizer.T("Role_" + (int)role)) : "";
        SignatureSummaryText = signature.SummaryText ?? "";

        byte[] png = null;
        // A failing image load is recorded but does not stop the rest; png stays null and the text
        // fields still show.
        try { png = await LoadSignatureBytesAsync(signature); }
        catch (Exception ex) { DesktopDiagnostics.Record(ex, "TimeEditor.SignatureImage"); }
        SignatureImage = ToBitmap(png);

        // The check runs even with no bytes; any result other than Verified or Mismatch shows the
        // "image pending" text.
        SignatureIntegrityState state = SignatureIntegrity.Verify(signature, png);
        SignatureIntegrityOk = state == SignatureIntegrityState.Verified;
        SignatureIntegrityFailed = state == SignatureIntegrityState.Mismatch;
        SignatureIntegrityText = state switch
        {
            SignatureIntegrityState.Verified => Localizer.T("Signature_IntegrityOk"),
            SignatureIntegrityState.Mismatch => Localizer.T("Signature_IntegrityFailed"),
            _ => Localizer.T("Signature_ImagePending")
        };
    }

    /// <summary>
    /// Returns null when services are not available, the file name gives no path or the file does
    /// not exist; otherwise the bytes are read through the attachment protector.
    /// </summary>
    private async Task<byte[]> LoadSignatureBytesAsync(ClientSignature signature)
    {
        if (SignatureImageLoader is { } loader) { return await loader(signature); }
        var services = App.Services;
        if (services is null) { return null; }
        if (!services.GetRequiredService<DesktopBlobPaths>().TrySignaturePath(signature.FileName, out string path)
            || !System.IO.File.Exists(path)) { return null; }
        var protector = await services.GetRequiredService<AttachmentProtectorProvider>().GetAsync();
        return await protector.ReadBytesAsync(path);
    }

    /// <summary>
    /// Returns null for null, empty or undecodable bytes, so a broken image only leaves the image
    /// area empty.
    /// </summary>
    private static Bitmap ToBitmap(byte[] png)
    {
        if (png is null || png.Length == 0) { return null; }
        try { using var stream = new System.IO.MemoryStream(png); return new Bitmap(stream); }
        catch { return null; }
    }

    /// <summary>
    /// HasSignatureImage is computed, so it is announced whenever SignatureImage changes.
    /// </summary>
    partial void OnSignatureImageChanged(Bitmap value) => OnPropertyChanged(nameof(HasSignatureImage));
    partial void OnSignatureSummaryTextChanged(string value) => OnPropertyChanged(nameof(HasSignatureSummary));

    /// <summary>
    /// The generated hook cannot await, so the reload is started and left to finish on its own.
    /// </summary>
    partial void OnCaseIndexChanged(int value) => OnCaseChangedAsync();

    /// <summary>
    /// A case change always re-runs the automatic measure choice, replacing any measure picked by
    /// hand for the previous case.
    /// </summary>
    private async Task OnCaseChangedAsync()
    {
        await ReloadMeasuresAsync();
        SelectAutoMeasure();
        await UpdateRatePreviewAsync();
        OnPropertyChanged(nameof(CanSign));
    }

    partial void OnActivityIndexChanged(int value)
    {
        // The default is reapplied while the user has not picked a mode, or when mode 0 is
        // selected; a manual choice of 1 or 2 survives activity changes.
        if (!_contactModeManual || ContactModeIndex == 0) { ApplyContactDefault(); }
        UpdateRatePreviewAsync();
    }

    partial void OnMeasureIndexChanged(int value) => UpdateRatePreviewAsync();
    partial void OnDateChanged(DateTimeOffset? value) => UpdateRatePreviewAsync();

    partial void OnContactModeIndexChanged(int value)
    {
        // Only user changes mark the mode as manual; ApplyContactDefault sets the guard around its
        // own assignment.
        if (!_applyingContactDefault) { _contactModeManual = true; }
    }

    private void ApplyContactDefault()
    {
        var activity = SelectedActivity;
        // With no activity selected the entity's stored Kind is used; otherwise the kind comes
        // from the activity's technical code.
        WorkTimeKind kind = activity is null ? _entity.Kind : MapKind(activity.TechnicalCode);
        ContactMode mode = ContactModeResolver.Default(activity?.TechnicalCode, kind);
        _applyingContactDefault = true;
        ContactModeIndex = (int)mode;
        _applyingContactDefault = false;
        // Clearing the flag lets later activity changes keep updating the mode.
        _contactModeManual = false;
    }

    /// <summary>Standard texts: another snippet row per choice, no separator logic to maintain.</summary>
    [RelayCommand]
    private async Task ChoosePhraseAsync()
    {
        // Read-only entries open no picker.
        if (!IsEditable) { return; }
        WorkspaceSettings settings = await _store.GetSettingsAsync();
        // The context is built from the workspace's server user and team ids.
        var context = new TemplateTextUserContext(settings.ServerUserId, settings.ServerTeamIds);
        // Seeder: if the working set is still empty, it gets filled from the standard catalog.
        await ActivityPhraseSeeder.EnsureSeededAsync(_store.TemplateTexts, settings.ServerUserId, DateTimeOffset.UtcNow);
        IReadOnlyList<TemplateText> templates = await _store.GetTemplateTextsAsync();
        // The my-texts filter decides what is on offer; catalog and error order stay alphabetical.
        IReadOnlyList<string> existing = ActivityPhraseCatalog.Split(ActivityDescription);
        var vm = new ActivityPhrasePickerViewModel(templates, context, existing);
        await DesktopDialogs.ShowAsync(new ActivityPhrasePickerWindow { DataContext = vm }, OwnerWindow);
        IReadOnlyList<string> result = vm.Result;
        if (result is null) { return; }   // break off → text unchanged

        // Phrases that are in no catalog stay untouched.
        var known = new HashSet<string>(vm.KnownTexts, StringComparer.Ordinal);
        // Example: a description with known phrase A and unknown phrase X plus a picker result of
        // B becomes X followed by B; A is dropped unless picked again.
        IEnumerable<string> kept = existing.Where(p => !known.Contains(p));
        ActivityDescription = ActivityPhraseCatalog.Join(kept.Concat(result));

        // Last use tracked per snippet.
        foreach (TemplateText picked in vm.PickedTemplates)
        {
            // Each picked template gets its last-use time and is written back one by one.
            TemplateTextService.MarkUsed(picked, DateTimeOffset.UtcNow);
            await _store.TemplateTexts.UpsertAsync(picked);
        }
    }

    /// <summary>Window that opens it — set from TimeEditorWindow.xaml.cs.</summary>
    public Avalonia.Controls.Window OwnerWindow { get; set; }

    [RelayCommand]
    private async Task CollectSignatureAsync()
    {
        if (!IsEditable) { return; }
        // A signature belongs to a case, so without a case nothing is stored and the error is
        // shown.
        if (SelectedCaseId is not { } caseId) { Error = Localizer.T("Signature_CaseRequired"); return; }
        // First persist the time so that the new signature hangs on a work entry of this case.
        if (!await PersistAsync()) { return; }
        var services = App.Services;
        if (services is null) { return; }
        // The entry comes from Edit Time, so the new signature is linked to it.
        var vm = new SignatureViewModel(_store, services.GetRequiredService<IClock>(), services.GetRequiredService<DesktopBlobPaths>(),
            services.GetRequiredService<AttachmentProtectorProvider>(), caseId, null, entryIds: [_entity.Id]);
        await vm.InitializeAsync();
        await DesktopDialogs.ShowAsync(new SignatureWindow { DataContext = vm }, OwnerWindow);
        // Runs however the signature window was closed, so the shown state always matches the
        // store.
        await ReloadSignatureAsync();
    }

    /// <summary>"Mark as Rejected": marks the entry deliberately unsigned.</summary>
    [RelayCommand]
    private async Task DeclineSignatureAsync()
    {
        // The entry is stored first, so the decline applies to the current form values and a new
        // entry exists in the store.
        if (!IsEditable) { return; }
        if (!await PersistAsync()) { return; }
        await _signatures.DeclineAsync(_entity.Id);
        await ReloadSignatureAsync();
    }

    /// <summary>"Reset Signature": the signature leaves the project file.</summary>
    [RelayCommand]
    private async Task ResetSignatureAsync()
    {
        if (!IsEditable) { return; }
        // Persist any open changes first so the reset doesn't get overwritten by the next save.
        if (!await PersistAsync()) { return; }
        // The reset runs on the stored entry, then the view reads the result back.
        await _signatures.ResetAsync(_entity.Id);
        await ReloadSignatureAsync();
    }

    private async Task ReloadSignatureAsync()
    {
        // Only the signature fields are taken from the stored copy, so unsaved form edits are not
        // overwritten; a missing record leaves the entity as it is.
        WorkTimeEntry refreshed = await _store.WorkTimeEntries.GetAsync(_entity.Id);
        if (refreshed is not null)
        {
            _entity.SignatureId = refreshed.SignatureId;
            _entity.SignatureState = refreshed.SignatureState;
        }
        _original = Snapshot(_entity);        // signature actions count as saved (no save hint on close)
        SignatureRemovedHint = "";
        RefreshSignatureState();             // show the signature status
        await RefreshSignatureDetailAsync();
    }

    /// <summary>Deliberately deletes the entry. The linked trip goes too (ADR 0056);
    /// a lock is honoured exactly like in saving.</summary>
    [RelayCommand]
    private async Task DeleteAsync()
    {
        // The command does nothing for new, locked or foreign entries, the same cases in which
        // CanDelete is false.
        if (_isNew || IsLocked || IsForeign) { return; }
        var confirmWindow = new ConfirmWindow(
            Localizer.T("Common_Delete"),
            Localizer.T(_entity.TripId is not null ? "Editor_ConfirmDeleteTimeWithTrip" : "Editor_ConfirmDeleteTime"),
            Localizer.T("Common_Delete"), Localizer.T("Common_Cancel"), destructive: true);
        // Without an owner window no dialog is shown and the result counts as not confirmed, so
        // nothing is deleted.
        bool confirmed = OwnerWindow is not null && await confirmWindow.ShowDialog<bool>(OwnerWindow);
        if (!confirmed) { return; }
        await _store.WorkTimeEntries.DeleteAsync(_entity.Id);
        // The trip is deleted after the entry, and only when one is linked.
        if (_entity.TripId is { } tripId) { await _store.Trips.DeleteAsync(tripId); }   // trip entries die with it
        // Stops the stopwatch so it does not keep ticking for a closed dialog.
        _timer?.Stop();
        RequestClose?.Invoke();
    }

    private async Task ReloadMeasuresAsync()
    {
        // With no case there are no measures, and the list holds only the placeholder.
        _measures = SelectedCaseId is { } cid
            ? MeasureService.Active(await _store.GetMeasuresForCaseAsync(cid)).ToList()
            : new List<CaseMeasure>();
        MeasureNames = new[] { Localizer.T("Time_NoMeasure") }.Concat(_measures.Select(m => m.Name)).ToArray();
        // Keeps the index valid: an index of 3 with a new case that has one measure (two names)
        // falls back to 0.
        if (MeasureIndex >= MeasureNames.Length) { MeasureIndex = 0; }
    }

    private void SelectAutoMeasure()
    {
        // When AutoSelect returns null, or returns a measure not in the list, the index falls back
        // to 0, "no measure".
        CaseMeasure auto = MeasureService.AutoSelect(_measures);
        MeasureIndex = auto is null ? 0 : Math.Max(0, _measures.FindIndex(m => m.Id == auto.Id) + 1);
    }

    private async Task UpdateRatePreviewAsync()
    {
        var item = await ResolveRateItemAsync();
        // Shows either the "no rate" text or the name of the resolved rate item.
        RateInfo = item is null ? Localizer.T("Time_NoRate") : string.Format(Localizer.T("Time_RateAssigned"), item.Name);
    }

    private async Task<ServiceRateItem> ResolveRateItemAsync()
    {
        // Without a measure there are no agreements to search, so there is no rate item.
        if (SelectedMeasureId is not { } mid) { return null; }
        IReadOnlyList<RateAgreement> agreements = await _store.GetRateAgreementsForMeasureAsync(mid);
        var items = new List<ServiceRateItem>();
        // Items of all active agreements for the measure are pooled before one resolution.
        foreach (RateAgreement agreement in agreements.Where(a => a.IsActive))
        { items.AddRange(await _store.GetRateItemsForAgreementAsync(agreement.Id)); }
        // The choice among the pooled items uses the selected activity id and the form date.
        return RateResolver.Resolve(items, SelectedActivity?.Id, EditorHelpers.ToDate(Date));
    }

    /// <summary>
    /// Index 0 ("no case") and any out-of-range index give null.
    /// </summary>
    private Guid? SelectedCaseId => CaseIndex <= 0 || CaseIndex >= _cases.Count ? null : _cases[CaseIndex].Id;
    /// <summary>
    /// Unlike case and measure, index 0 is a real activity here, so only out-of-range values give
    /// null.
    /// </summary>
    private ActivityType SelectedActivity => ActivityIndex < 0 || ActivityIndex >= _activities.Count ? null : _activities[ActivityIndex];
    /// <summary>
    /// Shifted by one for the placeholder: MeasureIndex 2 maps to _measures[1].
    /// </summary>
    private Guid? SelectedMeasureId => MeasureIndex <= 0 || MeasureIndex - 1 >= _measures.Count ? null : _measures[MeasureIndex - 1].Id;

    [RelayCommand]
    private void ToggleTimer()
    {
        if (TimerRunning)
        {
            _timer?.Stop(); _timer = null; TimerRunning = false;
            // Rounded to whole minutes with midpoints going up: 2.5 minutes becomes 3, while 0.4
            // becomes 0 and adds nothing.
            int elapsed = (int)Math.Round((DateTime.Now - _timerStart).TotalMinutes, MidpointRounding.AwayFromZero);
            if (elapsed > 0)
            {
                // Elapsed time is added to what is already typed: "30" plus 3 gives "33";
                // unparsable text counts as 0.
                int existing = int.TryParse(Minutes, out int e) ? e : 0;
                Minutes = (existing + elapsed).ToString();
            }
            TimerDisplay = "";
        }
        else
        {
            // The start uses local time, the same clock the tick handler and the stop branch read.
            _timerStart = DateTime.Now;
            TimerRunning = true;
            TimerDisplay = string.Format(Localizer.T("Time_TimerRunning"), "00:00");
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (_, _) =>
            {
                TimeSpan span = DateTime.Now - _timerStart;
                // Whole minutes are not capped at 59, so a 75-minute run shows as 75:xx.
                TimerDisplay = string.Format(Localizer.T("Time_TimerRunning"), $"{(int)span.TotalMinutes:00}:{span.Seconds:00}");
            };
            _timer.Start();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Closes without writing; form changes since the last persist are dropped.
        _timer?.Stop();
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Read-only: close without touching the store (ADR 0058).
        if (IsLocked || IsForeign) { RequestClose?.Invoke(); return; }
        // A failed persist leaves the dialog open with Error set.
        if (!await PersistAsync()) { return; }
        if (SignatureRemovedHint.Length > 0) { return; }   // show the hint first, close on the next save
        _timer?.Stop();
        RequestClose?.Invoke();
    }

    /// <summary>Turns the form into the entity (with the lock check) and stores it. False = stays open, Error set.</summary>
    private async Task<bool> PersistAsync()
    {
        // Checks run in order: foreign owner, activity, case for case-related work, positive
        // minutes, then the lock; the first failure sets Error and stops.
        if (IsForeign) { Error = Localizer.T("Time_ForeignBanner"); return false; }
        var activity = SelectedActivity;
        if (activity is null) { Error = Localizer.T("Time_ErrActivity"); return false; }
        Guid? caseId = SelectedCaseId;
        if (activity.Scope == ActivityScope.CaseRelated && caseId is null) { Error = Localizer.T("Time_ErrCaseRequired"); return false; }
        // The start/end span wins over the typed minutes when it is positive.
        int min = ComputeMinutes();
        if (min <= 0) { Error = Localizer.T("Editor_ErrMinutes"); return false; }
        DateOnly newDate = EditorHelpers.ToDate(Date);

        // Uses the form's new date and case, so moving an existing entry into a closed period is
        // refused. New entries are checked the same way.
        if (await _locks.FindLockAsync(newDate, caseId) is { } existing)
        {
            Error = string.Format(Localizer.T("Time_LockedBanner"),
                existing.ClosedAt.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture),
                string.IsNullOrWhiteSpace(existing.ClosedByName) ? Localizer.T("Time_LockedUnknown") : existing.ClosedByName);
            return false;
        }

        _entity.CaseId = caseId;
        // Kind is recomputed only when the activity changes, so an unchanged activity keeps
        // whatever Kind is stored.
        if (_entity.ActivityTypeId != activity.Id) { _entity.ActivityTypeId = activity.Id; _entity.Kind = MapKind(activity.TechnicalCode); }
        _entity.Date = newDate;
        _entity.Minutes = min;
        // With the times mode off, both stored times are cleared even if the pickers still hold
        // values.
        _entity.StartTime = UseTimes && StartTime is { } s ? TimeOnly.FromTimeSpan(s) : null;
        _entity.EndTime = UseTimes && EndTime is { } e ? TimeOnly.FromTimeSpan(e) : null;
        _entity.Note = EditorHelpers.Clean(Note);
        _entity.MeasureId = SelectedMeasureId;
        // Clamped to 0..2, so an index outside the enum range is never stored.
        _entity.ContactMode = (ContactMode)Math.Clamp(ContactModeIndex, 0, 2);
        _entity.ActivityDescription = EditorHelpers.Clean(ActivityDescription);
        // The rate item is resolved again from the current selection, and the billing status
        // follows from it.
        var item = await ResolveRateItemAsync();
        _entity.RateItemId = item?.Id;
        _entity.BillingStatus = BillingStatusResolver.Derive(item);
        // The owner is set only on a new entry that has none yet; later saves never change it.
        if (_isNew && _entity.OwnerUserId is null) { _entity.OwnerUserId = _currentUserId; }   // fix the creator (ADR 0058)

        // Every change after the creation revokes the signature (needs a new
        // signature). The hint is displayed up here.
        bool signatureRemoved = SignatureGuard.ApplyOnEdit(_original, _entity);

        if (_isNew)
        {
            // Race closure A2 (ADR 0042 A7): check "already exists?" and insert in one transaction, so a
            // concurrently arriving sync entry (DailyWorkRecord) has no window in which this insert
            // produces a duplicate.
            bool alreadyStored = false;
            await _store.RunInTransactionAsync(tx =>
            {
                // If an entry with this Id is already stored, nothing is written and the save is
                // refused.
                if (tx.Get<WorkTimeEntry>(_entity.Id) is not null) { alreadyStored = true; return; }
                tx.Upsert(_entity);
            });
            if (alreadyStored) { Error = Localizer.T("Editor_ErrEntryArrivedMeanwhile"); return false; }
        }
        else { await _store.WorkTimeEntries.UpsertAsync(_entity); }
        // The new snapshot is the baseline for the next comparison, so a second save without
        // changes removes no signature.
        _original = Snapshot(_entity);
        _isNew = false;
        // After the first write the entry exists, so only a lock can block deletion.
        CanDelete = !IsLocked;        // now there is something to delete
        Error = "";
        // Cleared on a save that keeps the signature; SaveAsync reads this text to decide whether
        // to close.
        SignatureRemovedHint = signatureRemoved ? Localizer.T("Signature_RemovedOnEdit") : "";
        if (signatureRemoved) { RefreshSignatureState(); ClearSignatureDetail(); }   // the signature is gone too
        return true;
    }

    private int ComputeMinutes()
    {
        // Example: 08:30 to 10:15 gives 105 minutes; an end at or before the start falls back to
        // the Minutes text.
        if (UseTimes && StartTime is { } s && EndTime is { } e)
        {
            int span = (int)(e - s).TotalMinutes;
            if (span > 0) { return span; }
        }
        return int.TryParse(Minutes, out int m) ? m : 0;
    }

    /// <summary>
    /// Inactive types are dropped; equal SortOrder values are ordered by display name, ignoring
    /// case.
    /// </summary>
    private static List<ActivityType> SortedActivities(IEnumerable<ActivityType> activities) =>
        activities.Where(a => a.IsActive).OrderBy(a => a.SortOrder).ThenBy(a => a.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>
    /// Codes match exactly and are case-sensitive. Any unlisted code maps to Other.
    /// </summary>
    private static WorkTimeKind MapKind(string code) => code switch
    {
        "travel-time" => WorkTimeKind.Travel,
        "documentation" => WorkTimeKind.Documentation,
        "client-contact-phone" => WorkTimeKind.Phone,
        "client-contact-personal" or "help-plan-meeting" or "client-related-contact-agreed"
            or "client-related-contact-not-agreed" or "missed-visit" => WorkTimeKind.DirectContact,
        _ => WorkTimeKind.Other
    };
}
