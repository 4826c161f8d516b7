/*
 * Backs a dialog for creating or editing a goal and its ordered sub-steps. The constructor copies
 * the goal's stored values into bindable fields and builds option lists for status, predecessor
 * and review, where index 0 of the last two means "none". InitializeAsync must run before editing
 * an existing goal so its stored steps fill Steps. Add and remove commands change only the
 * in-memory list and a record of removed step ids. SaveAsync validates the title, writes the
 * fields back to the goal, applies removals, upserts every remaining step with a fresh order and
 * then raises RequestClose.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Eine Teilschritt-Zeile im Editor.</summary>
public sealed partial class GoalStepVm : ObservableObject
{
    /// <summary>
    /// A null id marks a step added in this dialog and not yet stored, so SaveAsync creates a new
    /// record for it.
    /// </summary>
    public GoalStepVm(Guid? id, string title, bool isDone)
    {
        Id = id;
        _title = title;
        _isDone = isDone;
    }

    public Guid? Id { get; }

    [ObservableProperty] private string _title;
    [ObservableProperty] private bool _isDone;
}

/// <summary>
/// Bearbeiten/Neu eines Ziels inkl. Teilschritten — ein Dialog im Stil des
/// Case-/Kid-Editors.
/// </summary>
public sealed partial class GoalEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    private readonly Goal _entity;
    private readonly bool _isNew;
    /// <summary>
    /// Holds ids of removed stored steps. SaveAsync deletes them after the goal is written.
    /// </summary>
    private readonly List<Guid> _removedSteps = new();
    private readonly List<Goal> _predecessors;
    private readonly List<HelpPlanReview> _reviews;

    public GoalEditorViewModel(
        IDataStore store,
        Goal entity,
        bool isNew,
        List<Goal> goalsOfCase,
        List<HelpPlanReview> reviews)
    {
        _store = store;
        _entity = entity;
        _isNew = isNew;
        // The goal itself is left out, so it can never be offered as its own predecessor.
        _predecessors = goalsOfCase.Where(g => g.Id != _entity.Id).ToList();
        _reviews = reviews;

        HeaderText = isNew
            ? Localizer.T("Goals_EditorNew")
            : Localizer.T("Goals_EditorEdit");
        // Five labels, matching the 0–4 range that SaveAsync clamps the status to.
        StatusOptions = Enumerable.Range(0, 5)
                                  .Select(i => Localizer.T("GoalStatus_" + i)).ToArray();
        PredecessorOptions = new[] { Localizer.T("Goals_NoPredecessor") }
            .Concat(_predecessors.Select(g => g.Title)).ToArray();
        ReviewOptions = new[] { Localizer.T("Goals_NoReview") }.Concat(
            _reviews.Select(r => $"{r.Date:dd.MM.yyyy} · {r.Title}")).ToArray();
        // The fields start from the goal as stored; a new goal starts today.
        _title = entity.Title;
        _description = entity.Description ?? "";
        _start = EditorHelpers.ToDto(entity.StartDate);
        _hasTarget = entity.TargetDate is not null;
        _target = entity.TargetDate is { } target ? EditorHelpers.ToDto(target) : null;
        _statusIndex = (int)entity.Status;
        // FindIndex gives -1 when no goal matches, which becomes 0, the "none" entry. A
        // predecessor at list position 2 becomes option 3, because option 0 is the "none" text.
        _predecessorIndex = _predecessors.FindIndex(g => g.Id == entity.PredecessorGoalId) + 1;
        _reviewIndex = _reviews.FindIndex(r => r.Id == entity.ReviewId) + 1;
        _hasAchieved = entity.AchievedDate is not null;
        _achieved = entity.AchievedDate is { } achieved ? EditorHelpers.ToDto(achieved) : null;
        _newStepText = "";
        _error = "";
    }

    public string HeaderText { get; }
    public string[] StatusOptions { get; }
    public string[] PredecessorOptions { get; }
    public string[] ReviewOptions { get; }

    public ObservableCollection<GoalStepVm> Steps { get; } = new();

    public event Action? RequestClose;

    public async Task InitializeAsync()
    {
        // A new goal has no stored steps to load.
        if (_isNew) return;

        foreach (var step in (await _store.GetStepsForGoalAsync(_entity.Id))
                 .OrderBy(s => s.SortOrder))
        {
            Steps.Add(new GoalStepVm(step.Id, step.Title, step.IsDone));
        }
    }

    [ObservableProperty] private string _title;
    [ObservableProperty] private string _description;
    [ObservableProperty] private DateTimeOffset? _start;
    [ObservableProperty] private bool _hasTarget;
    [ObservableProperty] private DateTimeOffset? _target;

    [ObservableProperty]
    private int _statusIndex;

    /// <summary>Index 0 = kein Vorgänger (Goal-<c>PredecessorGoalId</c>).</summary>
    [ObservableProperty] private int _predecessorIndex;

    /// <summary>Index 0 = kein Plangespräch (Goal-<c>ReviewId</c>).</summary>
    [ObservableProperty] private int _reviewIndex;

    [ObservableProperty] private bool _hasAchieved;
    [ObservableProperty] private DateTimeOffset? _achieved;
    [ObservableProperty] private string _newStepText;

    /// <summary>
    /// Wer das Ziel auf «Erreicht» stellt, meint meist auch das Datum.
    /// Daher: auf «Erreicht» gestellt und der Datums-Schalter ist noch aus →
    /// einschalten und heute vorbelegen. Ein sichtbarer Schalter, keine stille
    /// Annahme: wer den Wert nicht will, schaltet ihn aus.
    /// </summary>
    partial void OnStatusIndexChanged(int value)
    {
        // The toggle check means a date the user already set is not overwritten.
        if (value == 3 && !HasAchieved)
        {
            HasAchieved = true;
            Achieved = DateTimeOffset.Now;
        }
    }

    [ObservableProperty] private string _error;

    [RelayCommand]
    private void AddStep()
    {
        // Blank or whitespace-only input adds nothing and leaves the text box as it is.
        var title = NewStepText?.Trim() ?? "";
        if (title.Length == 0) return;

        Steps.Add(new GoalStepVm(null, title, false));
        NewStepText = "";
    }

    [RelayCommand]
    private void RemoveStep(GoalStepVm step)
    {
        if (step is null) return;
        // Only steps that were already stored need a delete. Unsaved ones simply leave the list.
        if (step.Id is { } id) _removedSteps.Add(id);
        Steps.Remove(step);
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Nothing is written when the title is missing. The dialog stays open and shows the error.
        if (string.IsNullOrWhiteSpace(Title))
        {
            Error = Localizer.T("Goals_ErrTitle");
            return;
        }

        _entity.Title = Title.Trim();
        _entity.Description = EditorHelpers.Clean(Description);
        _entity.StartDate = EditorHelpers.ToDate(Start);
        _entity.TargetDate = HasTarget ? EditorHelpers.ToDate(Target) : null;
        _entity.Status = (GoalStatus)Math.Clamp(StatusIndex, 0, 4);
        // The index is shifted back by one because of the "none" entry. An index past the list end
        // also yields no predecessor.
        _entity.PredecessorGoalId = PredecessorIndex > 0 && PredecessorIndex - 1 < _predecessors.Count
            ? _predecessors[PredecessorIndex - 1].Id : null;
        _entity.ReviewId = ReviewIndex > 0 && ReviewIndex - 1 < _reviews.Count
            ? _reviews[ReviewIndex - 1].Id : null;
        // Erreicht-Datum: Schalter + Datum, wie beim Plangespräch — wer «Erreicht»
        // setzt, trägt das Datum in der Regel ein; der Schalter ist nur der
        // ehrliche Ausdruck, ob ein Datum existiert.
        _entity.AchievedDate = HasAchieved ? EditorHelpers.ToDate(Achieved) : null;

        // The count is taken before the upsert, so with 3 goals already in the case the new one
        // gets order 3 and lands last.
        if (_isNew)
            _entity.SortOrder = (await _store.GetGoalsForCaseAsync(_entity.CaseId)).Count;

        await _store.Goals.UpsertAsync(_entity);

        foreach (var removed in _removedSteps)
            await _store.GoalSteps.DeleteAsync(removed);

        // Stored steps are read after the deletions, so removed ids cannot be matched again.
        var existingSteps = _isNew
            ? new Dictionary<Guid, GoalStep>()
            : (await _store.GetStepsForGoalAsync(_entity.Id)).ToDictionary(s => s.Id);

        var order = 0;
        foreach (var vm in Steps)
        {
            // A step whose id is null or not found among the stored steps is saved as a new
            // GoalStep.
            var existing = vm.Id is { } sid && existingSteps.TryGetValue(sid, out var s) ? s : new GoalStep();
            existing.GoalId = _entity.Id;
            existing.Title = vm.Title.Trim();
            existing.IsDone = vm.IsDone;
            // Orders are renumbered from 0 in the list's current order, which closes any gaps left
            // by removals.
            existing.SortOrder = order++;
            await _store.GoalSteps.UpsertAsync(existing);
        }

        // The dialog closes only after the goal and all step writes have completed.
        RequestClose?.Invoke();
    }
}
