using System;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Eine Zeile der Praxis-Auswertung (Zeitraum).</summary>
public sealed record PracticeCaseRow(Guid CaseId, string Alias, string HoursText, double Share);
