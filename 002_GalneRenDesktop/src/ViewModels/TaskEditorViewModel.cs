/*
 * Backs a dialog that edits one work task, either the one passed in or a fresh WorkTask. The
 * constructor copies the task's fields into bindable properties, turning its case id into a
 * position in the case list and its priority into an integer index. Save checks the title, writes
 * the properties back onto the same task object and upserts it. Delete asks for confirmation in a
 * modal window and then removes the task by id. Cancel, a finished save and a finished delete all
 * raise RequestClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.Views;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Create or edit a work task. Optionally links it to a case.
/// </summary>
public sealed partial class TaskEditorViewModel : ViewModelBase, IEditorDialog
{
    private readonly IDataStore _store;
    /// <summary>
    /// The object that SaveAsync changes in place and upserts, and whose Id DeleteAsync removes.
    /// </summary>
    private readonly WorkTask _entity;
    private readonly List<CaseOption> _cases;

    [ObservableProperty] private int _caseIndex;
    [ObservableProperty] private bool _hasDue;
    [ObservableProperty] private bool _canDelete;

    public string HeaderText { get; }
    public string[] CaseNames { get; }
    public string[] Priorities { get; }

    [ObservableProperty] private string _title;
    [ObservableProperty] private string _description;
    [ObservableProperty] private DateTimeOffset? _due;
    [ObservableProperty] private int _priorityIndex;
    [ObservableProperty] private string _error;

    public event Action? RequestClose;

    /// <summary>
    /// <paramref name="cases"/> starts with the "no case" entry (Guid.Empty), which is index 0; a
    /// task linked to a case missing from the list shows that entry.
    /// </summary>
    public TaskEditorViewModel(IDataStore store, List<CaseOption> cases, WorkTask? existing = null)
    {
        _store = store;
        _cases = cases;
        _entity = existing ?? new WorkTask();
        HeaderText = existing == null ? Localizer.T("Editor_NewTask") : Localizer.T("Editor_EditTask");
        CaseNames = cases.Select(c => c.Name).ToArray();
        Priorities = DomainLabels.Priorities;
        _title = _entity.Title;
        _description = _entity.Description ?? "";
        // FindIndex returns -1 when the id is not found, and Math.Max turns that into 0.
        _caseIndex = _entity.CaseId is { } id ? Math.Max(0, cases.FindIndex(c => c.Id == id)) : 0;
        _hasDue = _entity.DueDate is not null;
        // Due is filled even when the task has no due date; only HasDue decides whether it is
        // saved.
        _due = EditorHelpers.ToDto(_entity.DueDate ?? default);
        _priorityIndex = (int)_entity.Priority;
        _error = "";
        _canDelete = existing != null;
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (!CanDelete) return;
        var owner = global::GalneRen.Desktop.Services.DesktopDialogs.ActiveOwner();
        // With no owner window, nothing is deleted and the dialog stays open.
        if (owner is null) return;
        bool yes = await new ConfirmWindow(
            Localizer.T("Task_Delete"), Localizer.T("Task_DeleteConfirm"),
            Localizer.T("Common_Delete"), Localizer.T("Common_Cancel"),
            destructive: true).ShowDialog<bool>(owner);
        if (!yes) return;
        await _store.Tasks.DeleteAsync(_entity.Id);
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Title))
        {
            Error = Localizer.T("Editor_ErrTitle");
            return;
        }

        _entity.Title = Title.Trim();
        _entity.Description = EditorHelpers.Clean(Description);
        // Index 0 is the "no case" entry and gives null, as does an index outside the list.
        _entity.CaseId = (CaseIndex > 0 && CaseIndex < _cases.Count) ? _cases[CaseIndex].Id : null;
        _entity.DueDate = HasDue ? EditorHelpers.ToDate(Due) : null;
        // The picker index is used as the enum's integer value, so Priorities must follow the enum
        // order.
        _entity.Priority = (TaskPriority)PriorityIndex;

        await _store.Tasks.UpsertAsync(_entity);
        RequestClose?.Invoke();
    }
}
