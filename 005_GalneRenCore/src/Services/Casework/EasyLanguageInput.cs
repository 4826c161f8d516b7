/*
 * Immutable input record in which callers must set CaseAlias and Date when creating it, while
 * every other member is optional.
 */
namespace GalneRen.Core.Services.Casework;

using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using Microsoft.Extensions.AI;

public sealed record EasyLanguageInput
{
    public required string CaseAlias { get; init; }
    public required DateOnly Date { get; init; }
    /// <summary>
    /// Goals and Agreements default to empty arrays, so omitted lists read as empty, not null.
    /// </summary>
    public IReadOnlyList<Goal> Goals { get; init; } = Array.Empty<Goal>();
    public IReadOnlyList<Agreement> Agreements { get; init; } = Array.Empty<Agreement>();
    public DateOnly? NextMeeting { get; init; }
    public string? ProfessionalName { get; init; }
    public DocumentBranding? Branding { get; init; }
}
