/*
 * Immutable goal row whose optional text fields drive the Has* visibility flags, and whose color
 * string becomes a brush each time it is read.
 */
using Avalonia.Media;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Presentation row for the therapy-guide goal list.
/// </summary>
public sealed record GoalRow(
    Guid Id,
    string Title,
    string? Description,
    string Range,
    string Status,
    string StatusColor,
    string? Predecessor,
    string? Review,
    string? Achieved)
{
    /// <summary>
    /// Whitespace-only text counts as absent, just like null or empty.
    /// </summary>
    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
    public bool HasPredecessor => !string.IsNullOrWhiteSpace(Predecessor);
    public bool HasReview => !string.IsNullOrWhiteSpace(Review);
    public bool HasAchieved => !string.IsNullOrWhiteSpace(Achieved);

    /// <summary>
    /// A new brush is built on every access, and Color.Parse throws if StatusColor is not a
    /// recognised color string.
    /// </summary>
    public IBrush StatusBrush => new SolidColorBrush(Avalonia.Media.Color.Parse(StatusColor));
}
