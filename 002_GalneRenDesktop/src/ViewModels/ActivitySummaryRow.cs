/*
 * Immutable display row for an activity's label, duration and amount text.
 */
namespace GalneRen.Desktop.ViewModels;

public sealed record ActivitySummaryRow(string Label, string Duration, string Amount)
{
    public bool HasAmount => !string.IsNullOrWhiteSpace(Amount);
}
