namespace GalneRen.Desktop.ViewModels;

/// <summary>One appointment or follow-up line on the Today page.</summary>
public sealed record ApptRow(Guid Id, string TimeRangeText, string Title, bool IsOverdue);
