/*
 * Declares the data records for a development report: an input bundling one case, a date window
 * and its related casework records, and a draft holding a title, sections and an AI-assistance
 * flag.
 */
using System.Text.Json;
using GalneRen.Core.Domain;
using Microsoft.Extensions.AI;

namespace GalneRen.Core.Services.Casework;

/// <summary>A documentation entry together with its sections.</summary>
public sealed record DocumentationWithSections(Documentation Documentation, IReadOnlyList<DocumentationSection> Sections);

/// <summary>Inputs collected for one development report window.</summary>
public sealed record DevelopmentReportInput
{
    /// <summary>
    /// Case, From and To are required, so an initializer omitting any of them will not compile.
    /// </summary>
    public required Case Case { get; init; }
    public required DateOnly From { get; init; }
    public required DateOnly To { get; init; }

    /// <summary>
    /// Each collection defaults to empty rather than null, so callers may set only what they
    /// gathered and readers can enumerate without null checks.
    /// </summary>
    public IReadOnlyList<Goal> Goals { get; init; } = [];
    public IReadOnlyDictionary<Guid, IReadOnlyList<GoalProgressEntry>> ProgressByGoal { get; init; } = new Dictionary<Guid, IReadOnlyList<GoalProgressEntry>>();
    public IReadOnlyDictionary<Guid, IReadOnlyList<GoalStep>> StepsByGoal { get; init; } = new Dictionary<Guid, IReadOnlyList<GoalStep>>();
    public IReadOnlyList<Agreement> Agreements { get; init; } = [];
    public IReadOnlyList<DocumentationWithSections> Documentations { get; init; } = [];
    public IReadOnlyList<Appointment> Appointments { get; init; } = [];
    public IReadOnlyList<WorkTimeEntry> WorkTime { get; init; } = [];
    public IReadOnlyList<HelpPlanReview> Reviews { get; init; } = [];
}

/// <summary>AI-drafted development report sections.</summary>
public sealed record DevelopmentReportDraft(string Title, IReadOnlyList<DraftSection> Sections, bool AiAssisted);
