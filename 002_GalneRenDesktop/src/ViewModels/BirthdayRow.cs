namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Eine Zeile des Geburtstage-Fensters — eine Person, bereits aufbereitet.
/// </summary>
public sealed record BirthdayRow(Guid CaseId, string Name, string CaseAlias, string Detail, bool IsToday);
