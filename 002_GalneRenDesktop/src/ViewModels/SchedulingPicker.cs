using System;

namespace GalneRen.Desktop.ViewModels;

/// <summary>A household-linked contact selectable as a meeting participant.</summary>
public sealed partial class SchedulingPerson : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    public SchedulingPerson(Guid id, string name, string availability)
    {
        Id = id;
        Name = name;
        Availability = availability;
        // Every contact starts selected, so by default everyone is a participant.
        _isSelected = true;
    }

    public Guid Id { get; }
    public string Name { get; }
    public string Availability { get; }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    private bool _isSelected;
}

/// <summary>A case that can anchor a scheduling suggestion.</summary>
public sealed record SchedulingCaseOption(Guid Id, string Title)
{
    /// <summary>
    /// Controls that show the item as plain text show its title.
    /// </summary>
    public override string ToString() => Title;
}

/// <summary>One ranked candidate slot surfaced as a one-click tile.</summary>
public sealed record SchedulingSlot(DateTime Start, DateTime End, string When, string Who, bool SuitsEveryone);
