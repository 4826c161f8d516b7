using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Everything for one day: tasks and appointments together.</summary>
public sealed class PlanningDayGroup
{
    /// <summary>
    /// Items always starts empty and is never null.
    /// </summary>
    public PlanningDayGroup(string title) { Title = title; Items = new(); }
    public string Title { get; }
    public List<PlanningRowVm> Items { get; }
    /// <summary>
    /// Read from Items on each access and does not raise change notifications.
    /// </summary>
    public int Count => Items.Count;
}
