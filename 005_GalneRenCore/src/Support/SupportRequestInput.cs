/*
 * Holds the raw form values, fixed once initialised; Title and Description start empty rather than
 * null, while the optional texts stay null when left out.
 */
using GalneRen.Core.Security;

namespace GalneRen.Core.Support;

/// <summary>What the user entered in the support form.</summary>
public sealed record SupportRequestInput
{
    public SupportRequestKind Kind { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string? Steps { get; init; }
    public string? Expected { get; init; }
    public string? Benefit { get; init; }
    public string? ReplyEmail { get; init; }
    /// <summary>
    /// The security classification is carried on every input, whatever its Kind.
    /// </summary>
    public SecurityReportCategory SecurityCategory { get; init; }
    public SecurityReportSeverity SecuritySeverity { get; init; }
    public SecurityReportComponent SecurityComponent { get; init; }
}
