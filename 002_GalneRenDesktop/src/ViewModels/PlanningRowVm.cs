using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// One selectable row in the day list — a task or an appointment.
/// </summary>
public sealed partial class PlanningRowVm : ObservableObject
{
    public required Guid Id { get; init; }
    public string Time { get; init; } = "";

    /// <summary>A task without a time of day has no time.</summary>
    public bool HasTime => Time.Length > 0;
    public string Title { get; init; } = "";
    public string Meta { get; init; } = "";
    public bool IsTask { get; init; }
    /// <summary>
    /// Derived from IsTask, so every row is exactly one of task or appointment.
    /// </summary>
    public bool IsAppointment => !IsTask;

    public string TypeLabel { get; init; } = "";
    public bool CanStart { get; init; }
    public bool IsRunning { get; init; }
    public bool CanFollowUp { get; init; }
    public bool IsOverdue { get; init; }
    /// <summary>
    /// The only value that raises change notifications; every other value is fixed when the row is
    /// created.
    /// </summary>
    [ObservableProperty] private bool _isDone;
}
