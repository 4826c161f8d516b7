namespace GalneRen.Core.Services.Location;

/// <summary>
/// Keeps location based case opening calm: evaluations run at most every
/// <see cref="CaseLocationRules.MinEvaluationInterval"/>, a case that is already open is not
/// opened again, and a case opened by location is not reopened within
/// <see cref="CaseLocationRules.ReopenCooldown"/>.
/// </summary>
public sealed class CaseAutoOpenDebouncer
{
    private readonly Lock _gate = new();
    private DateTimeOffset? _lastEvaluation;
    private readonly Dictionary<Guid, DateTimeOffset> _opened = new();

    /// <summary>True (and recorded) when enough time has passed since the last evaluation.</summary>
    public bool TryBeginEvaluation(DateTimeOffset now)
    {
        using (_gate.EnterScope())
        {
            if (_lastEvaluation is { } last && now - last < CaseLocationRules.MinEvaluationInterval && now >= last)
                return false;
            _lastEvaluation = now;
            return true;
        }
    }

    /// <summary>False when the case is the open one or was opened by location within the cooldown.</summary>
    public bool CanOpen(Guid caseId, Guid? currentCaseId, DateTimeOffset now)
    {
        if (currentCaseId == caseId) return false;
        using (_gate.EnterScope())
        {
            return !_opened.TryGetValue(caseId, out var at) || now - at >= CaseLocationRules.ReopenCooldown || now < at;
        }
    }

    public void RecordOpened(Guid caseId, DateTimeOffset now)
    {
        using (_gate.EnterScope())
        {
            _opened[caseId] = now;
        }
    }

    /// <summary>Forgets every evaluation and opening.</summary>
    public void Reset()
    {
        using (_gate.EnterScope())
        {
            _lastEvaluation = null;
            _opened.Clear();
        }
    }
}
