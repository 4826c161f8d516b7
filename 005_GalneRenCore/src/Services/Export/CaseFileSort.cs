namespace GalneRen.Core.Services.Export;

/// <summary>
/// The five orderings the casefile list offers (ADR-0181 §3) — <see cref="ReferenceDate"/> is the
/// day's default, not an alias of "newest first"; see <see cref="CaseFileSelection.SortBy"/>.
/// </summary>
public enum CaseFileSort
{
    /// <summary>The case day's own date, newest first (§3's default — an "Erstgespräch" from two weeks
    /// ago still sorts where a same-day "Verlegung" would). A date without a time (<c>HasTime ==
    /// false</c>, the common case for a hand entry) sorts after every dated entry of the same day,
    /// by creation time: there is no finer-grained day order to prefer (ADR-0181 §3). A file with no
    /// <c>Appointment</c> at all is treated as dateless here, not as a date of its own — it has no
    /// day to compare, and the list shows no date header for it either.</summary>
    ReferenceDate = 0,

    /// <summary>When the file was created, newest first.</summary>
    Created = 1,

    /// <summary>When the file was last changed, newest first.</summary>
    Modified = 2,

    /// <summary>Document title, ignoring case — a name compare, not a date direction.</summary>
    Name = 3,

    /// <summary>Document type (the template that produced it), then title — a grouping compare.</summary>
    DocumentType = 4,
}
