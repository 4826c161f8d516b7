namespace GalneRen.Core.Services;

/// <summary>Which occurrences of a series an edit applies to.</summary>
public enum SeriesEditScope
{
    /// <summary>
    /// Ordered from narrowest to widest scope of occurrences affected.
    /// </summary>
    Single,
    Following,
    Entire,
}
