/*
 * Backs a dialog that creates or edits one help-plan review of a case. The constructor copies the
 * entity's values, or defaults for a new review, into bindable properties and builds the option
 * lists. Change handlers keep the title and date in step with the chosen kind and appointment.
 * SaveAsync writes the properties back, stores the entity and raises RequestClose; Cancel raises
 * it without touching the entity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Editiert eine Evaluation/Nachbesprechung.</summary>
public sealed partial class HelpPlanReviewEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    /// <summary>
    /// The passed-in review is only changed inside SaveAsync, so cancelling leaves it as it was.
    /// </summary>
    private readonly HelpPlanReview _entity;
    private readonly bool _isNew;
    private readonly List<Appointment> _appointments;

    public string HeaderText { get; }
    public string[] KindOptions { get; }
    public string[] StatusOptions { get; }
    public string[] AppointmentOptions { get; }
    public bool HasAppointments => _appointments.Count > 0;

    [ObservableProperty] private DateTimeOffset? _date;
    [ObservableProperty] private int _kindIndex;
    [ObservableProperty] private string _title;
    [ObservableProperty] private string _summary;
    [ObservableProperty] private bool _hasNextDate;
    [ObservableProperty] private DateTimeOffset? _nextDate;
    [ObservableProperty] private int _statusIndex;
    [ObservableProperty] private int _appointmentIndex;   // 0 = ohne
    [ObservableProperty] private string _error;

    public event Action? RequestClose;

    public HelpPlanReviewEditorViewModel(IDataStore store, Guid caseId, HelpPlanReview? existing,
        IReadOnlyList<Appointment> appointments)
    {
        _store = store;
        _entity = existing ?? new HelpPlanReview { CaseId = caseId };
        _isNew = existing is null;
        // Sorted newest first; option i of AppointmentOptions maps to _appointments[i - 1] because
        // index 0 is the "no appointment" entry.
        _appointments = appointments.OrderByDescending(a => a.Date).ToList();
        HeaderText = Localizer.T(_isNew ? "Reviews_EditorNew" : "Reviews_EditorEdit");
        KindOptions = Enumerable.Range(0, 3).Select(i => Localizer.T("ReviewKind_" + i)).ToArray();
        StatusOptions = Enumerable.Range(0, 3).Select(i => Localizer.T("ReviewStatus_" + i)).ToArray();
        AppointmentOptions = new[] { Localizer.T("Reviews_NoAppointment") }
            .Concat(_appointments.Select(a => $"{a.Date:dd.MM.yyyy} · {DomainLabels.Kind(a.Kind)}")).ToArray();
        // Fields are set directly here, so the change handlers below do not run during
        // construction.
        _title = _isNew ? KindOptions[0] : _entity.Title;
        _summary = _entity.Summary ?? "";
        _error = "";
        _date = EditorHelpers.ToDto(_entity.Date);
        _kindIndex = (int)_entity.Kind;
        _statusIndex = (int)_entity.Status;
        _hasNextDate = _entity.NextReviewDate is not null;
        _nextDate = _entity.NextReviewDate is { } next ? EditorHelpers.ToDto(next) : null;
        // FindIndex gives -1 when AppointmentId is null or unknown, so the +1 selects the "no
        // appointment" option 0.
        _appointmentIndex = _appointments.FindIndex(a => a.Id == _entity.AppointmentId) + 1;
    }

    partial void OnKindIndexChanged(int value)
    {
        // Guards against an index of -1, which a list control can report when nothing is selected.
        if (value < 0 || value >= KindOptions.Length) return;
        // Überschrift mitziehen, solange sie leer ist oder noch einem der Standardtitel entspricht.
        if (string.IsNullOrWhiteSpace(Title) || System.Array.Exists(KindOptions, t => t == Title))
            Title = KindOptions[value];
    }

    partial void OnAppointmentIndexChanged(int value)
    {
        // Picking an appointment copies its date into Date; choosing option 0 leaves the date as
        // it is.
        if (value > 0 && value - 1 < _appointments.Count)
            Date = EditorHelpers.ToDto(_appointments[value - 1].Date);
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Title)) { Error = Localizer.T("Reviews_ErrTitle"); return; }

        _entity.Date = EditorHelpers.ToDate(Date);
        // Clamping maps an out-of-range index such as -1 to 0 and 5 to 2 before the enum cast.
        _entity.Kind = (HelpPlanReviewKind)System.Math.Clamp(KindIndex, 0, 2);
        _entity.Title = Title.Trim();
        _entity.Summary = EditorHelpers.Clean(Summary);
        // With HasNextDate off, any date still held in NextDate is dropped.
        _entity.NextReviewDate = HasNextDate ? EditorHelpers.ToDate(NextDate) : null;
        _entity.Status = (HelpPlanReviewStatus)System.Math.Clamp(StatusIndex, 0, 2);
        _entity.AppointmentId = AppointmentIndex > 0 && AppointmentIndex - 1 < _appointments.Count
            ? _appointments[AppointmentIndex - 1].Id
            : null;

        if (_isNew)
        {
            // Neuer Eintrag kommt ans Ende der Reihenfolge.
            _entity.SortOrder = (await _store.GetReviewsForCaseAsync(_entity.CaseId)).Count;
        }

        await _store.HelpPlanReviews.UpsertAsync(_entity);

        RequestClose?.Invoke();
    }
}
