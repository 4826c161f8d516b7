/*
 * Builds a draft development report for one case over a chosen date range. The constructor
 * defaults the range to the six months ending today and offers AI wording only when it is entitled
 * and the generator exists and is available. LoadAsync may then move the start to the case's
 * approval period start. GenerateAsync gathers the case facts, hands them to
 * DevelopmentReportComposer and saves the result as a draft documentation, then stores its id and
 * raises RequestClose.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Ai;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Dialog: creates the development report for a period — compiled from the case facts, optionally worded by the local AI.</summary>
public sealed partial class DevelopmentReportViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly IClock _clock;
    private readonly ILocalTextGenerator _ai;
    private readonly Guid _caseId;

    [ObservableProperty] private DateTimeOffset? _from;
    [ObservableProperty] private DateTimeOffset? _to;
    [ObservableProperty] private bool _aiAvailable;
    [ObservableProperty] private bool _useAi;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private string _error = "";

    public event Action? RequestClose;

    public DevelopmentReportViewModel(IDataStore store, IClock clock, Guid caseId, ILocalTextGenerator? ai, bool aiEntitled)
    {
        // The null-forgiving store is only used when AiAvailable is true, and the constructor sets
        // that only for a non-null generator.
        _store = store; _clock = clock; _caseId = caseId; _ai = ai!;
        AiAvailable = aiEntitled && ai is not null && ai.IsAvailable;
        UseAi = AiAvailable;
        To = new DateTimeOffset(clock.Today.ToDateTime(TimeOnly.MinValue));
        // AddMonths clamps to the month's end, so a To on the 31st of August gives a From at the
        // end of February.
        From = To.Value.AddMonths(-6);
    }

    /// <summary>Created documentation draft.</summary>
    public Guid? CreatedDocumentationId { get; private set; }

    public async Task LoadAsync()
    {
        var c = await _store.Cases.GetAsync(_caseId);
        var today = _clock.Today;
        // The approval start is adopted only if it is strictly before today and less than two
        // years back; a start three years ago keeps the six-month default.
        if (c?.ApprovalPeriodStart is { } from && from < today && from > today.AddYears(-2))
            From = new DateTimeOffset(from.ToDateTime(TimeOnly.MinValue));
    }

    [RelayCommand]
    private Task Generate() => GenerateAsync();

    public async Task<bool> GenerateAsync()
    {
        // Rejects a second run while one is in progress, returning false without touching Error.
        if (IsBusy) return false;
        // An empty picker falls back to today's date, and only the date part is kept.
        var from = DateOnly.FromDateTime((From ?? DateTimeOffset.Now).Date);
        var to = DateOnly.FromDateTime((To ?? DateTimeOffset.Now).Date);
        // Equal dates are allowed, giving a one-day period.
        if (to < from) { Error = Localizer.T("DR_PeriodInvalid"); return false; }

        try
        {
            IsBusy = true; Error = ""; ProgressText = Localizer.T("DR_Collecting");

            var @case = await _store.Cases.GetAsync(_caseId);
            // A missing case returns false with no error text; the finally block still clears the
            // busy state.
            if (@case is null) return false;

            var goals = await _store.GetGoalsForCaseAsync(_caseId);
            var progress = new Dictionary<Guid, IReadOnlyList<GoalProgressEntry>>();
            var steps = new Dictionary<Guid, IReadOnlyList<GoalStep>>();
            foreach (var g in goals)
            {
                progress[g.Id] = await _store.GetProgressForGoalAsync(g.Id);
                steps[g.Id] = await _store.GetStepsForGoalAsync(g.Id);
            }
            var docs = new List<DocumentationWithSections>();
            foreach (var d in await _store.GetDocumentationsForCaseAsync(_caseId))
            {
                // Both bounds are inclusive, so documentations dated exactly on From or To are
                // included.
                if (d.Date < from || d.Date > to) continue;
                docs.Add(new DocumentationWithSections(d, await _store.GetSectionsForDocumentationAsync(d.Id)));
            }

            var input = new DevelopmentReportInput
            {
                Case = @case, From = from, To = to, Goals = goals,
                ProgressByGoal = progress, StepsByGoal = steps, Documentations = docs,
                Agreements = await _store.GetAgreementsForCaseAsync(_caseId),
                Appointments = await _store.GetAppointmentsForCaseAsync(_caseId),
                WorkTime = await _store.GetWorkTimeForCaseAsync(_caseId),
                Reviews = await _store.GetReviewsForCaseAsync(_caseId),
            };

            // AiAvailable is checked again so that UseAi alone cannot select the AI path.
            var useAi = UseAi && AiAvailable;
            ProgressText = Localizer.T(useAi ? "DR_Writing" : "DR_Composing");
            var draft = useAi
                ? await DevelopmentReportComposer.ComposeAsync(input, _ai)
                : DevelopmentReportComposer.Compose(input);

            var settings = await _store.GetSettingsAsync();
            // The draft is dated today, not at the period end, and the period is kept separately.
            var doc = new Documentation
            {
                CaseId = _caseId,
                Type = DocumentationType.DevelopmentReport,
                Title = draft.Title,
                Date = _clock.Today,
                PeriodStart = from,
                PeriodEnd = to,
                Author = settings.ProfessionalName,
                Status = DocumentationStatus.Draft,
            };
            await DocumentationBundle.Create(doc, draft.Sections).SaveAsync(_store);
            CreatedDocumentationId = doc.Id;

            // Raised only on success; an exception from the store or composer propagates after the
            // finally block resets the state.
            RequestClose?.Invoke();
            return true;
        }
        finally { IsBusy = false; ProgressText = ""; }
    }

    /// <summary>
    /// Closing this way leaves CreatedDocumentationId unset.
    /// </summary>
    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();
}
