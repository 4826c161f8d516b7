using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>One display row of the Roadmap, shaped for the exports.</summary>
public sealed record RoadmapGoal(
    Guid Id,
    string Title,
    DateOnly Start,
    DateOnly? Target,
    DateOnly? Achieved,
    GoalStatus Status,
    int Order,
    Guid? PredecessorId,
    Guid? ReviewId);
