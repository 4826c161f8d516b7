namespace GalneRen.Desktop.ViewModels;

/// <summary>Eine Monatsgruppe im Fenster, fertig aufbereitet.</summary>
public sealed record BirthdayMonthRow(string Title, IReadOnlyList<BirthdayRow> Entries);
