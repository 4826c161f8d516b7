using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// One tick on the roadmap's bottom timeline rail.
/// </summary>
public sealed record RoadmapTick(
    double X,
    string Label,
    bool IsYearStart);

/// <summary>
/// A goal bar's geometry on the roadmap, with the positions of its status markers.
/// </summary>
public sealed record RoadmapGoalShape(
    RoadmapGoal Goal,
    double X1,
    double X2,
    double Y,
    double Height,
    bool IsOpenEnded,
    double? AchievedX,
    double? ReviewX);
