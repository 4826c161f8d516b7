namespace GalneRen.Desktop.ViewModels;

/// <summary>Kalender-Option in der Person-Maske.</summary>
public sealed record PersonCalendarRow(Guid Id, string Label, string Detail);

/// <summary>Festes Angebot (Termin pro Woche o. Ä.) in der Person-Maske.</summary>
public sealed record PersonCommitmentRow(Guid Id, string Title, string When, bool IsManual);
