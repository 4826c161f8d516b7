using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// What a vignette answer is allowed to draw on — passed in rather than read from storage, so the
/// prompt builder and its parser stay pure and testable.
/// </summary>
public sealed record CaseVignetteInput
{
    /// <summary>
    /// Required members must be set at construction; the lists default to empty, so leaving them
    /// out gives no items rather than null.
    /// </summary>
    public required Case Case { get; init; }

    /// <summary>
    /// Today is supplied by the caller instead of read from the clock, so the same input always
    /// builds the same prompt.
    /// </summary>
    public required DateOnly Today { get; init; }

    public IReadOnlyList<Person> Persons { get; init; } = [];

    public IReadOnlyList<Goal> Goals { get; init; } = [];

    public IReadOnlyList<Agreement> Agreements { get; init; } = [];

    public IReadOnlyList<DocumentationWithSections> Documentations { get; init; } = [];

    /// <summary>
    /// Optional: turns a summary into an answer to a question. A blank value leaves the prompt
    /// asking for a general one.
    /// </summary>
    public string? Question { get; init; }

    /// <summary>
    /// How many of the most recent documentation entries to open up in full.
    /// </summary>
    public int RecentEntries { get; init; } = 5;
}
