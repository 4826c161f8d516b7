using System.Threading;
using System.Threading.Tasks;

namespace GalneRen.Infrastructure.Security;

/// <summary>
/// Contract for a store whose encrypted content is re-wrapped during a
/// key rotation.
/// </summary>
public interface IKeyRotationParticipant
{
    /// <summary>
    /// Number of items still waiting to be re-wrapped.
    /// </summary>
    Task<long> CountPendingRewrapAsync(CancellationToken ct = default);

    /// <summary>
    /// Re-wraps this participant's content and reports the outcome.
    /// </summary>
    Task<KeyRotationParticipantResult> RewrapAsync(CancellationToken ct = default);
}
