namespace GalneRen.Core.Services.Location;

/// <summary>
/// The result of evaluating the current position against open cases.
/// The service never navigates; callers map the
/// outcome and case identifier to a prompt or indicator.
/// </summary>
public sealed record CaseAutoOpenDecision(
    CaseAutoOpenOutcome Outcome,
    Guid? CaseId = null,
    double? DistanceMeters = null)
{
    /// <summary>Whether the caller should propose opening <see cref="CaseId"/>.</summary>
    public bool ShouldOpen => Outcome == CaseAutoOpenOutcome.Open;
}
