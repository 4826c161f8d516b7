namespace GalneRen.Desktop.ViewModels;

/// <summary>One open task on the Today page; <see cref="Description"/> holds the due-date line.</summary>
public sealed record TaskItemRow(Guid Id, string Title, string Description, bool IsDone, bool IsOverdue);
