using GalneRen.Licensing.Core;

namespace GalneRen.Client.Core;

/// <summary>
/// Decides whether the low-frequency reminder applies to this standalone
/// installation and supplies the grace level the card should heighten
/// against. There is deliberately no local grace timer: an offline client
/// simply keeps showing its last authoritative result.
/// </summary>
public static class LicenseReminderGate
{
    /// <summary>
    /// Returns None unless the installation qualifies and already had a non-None grace level, so
    /// qualifying clients with no grace skip the network refresh.
    /// </summary>
    public static async Task<GraceLevel> EvaluateAsync(
        ILicenseService license,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(license);

        var status = await license.GetStatusAsync(ct).ConfigureAwait(false);
        if (!Applies(status) || status.Grace == GraceLevel.None)
        {
            // Organization-managed, premium and backend-incomplete
            // installations show nothing regardless of any cached grace.
            return GraceLevel.None;
        }

        try
        {
            var refreshed = await license.RefreshAsync(ct: ct).ConfigureAwait(false);
            // The refreshed status is re-checked because a refresh can change plan, features or
            // identity.
            return Applies(refreshed) ? refreshed.Grace : GraceLevel.None;
        }
        catch (OperationCanceledException)
        {
            // Caller cancellation is rethrown rather than reported as the cached grace.
            throw;
        }
        catch (Exception)
        {
            // Refresh already softened every breaker/environment failure into
            // a provider.unavailable status; this catch is defense in depth
            // that preserves the last authoritative status offline and skips
            // a single evaluation after an unexpected implementation failure.
            return status.Grace;
        }
    }

    /// <summary>
    /// Only a non-premium standalone installation that the backend has
    /// completely described for its exact adjacent plan tier may see the
    /// card. An organization-managed licence is never labelled premium by
    /// the standalone check-out, and an unrecognized plan string grants
    /// features that are unsafe to contradict — both are therefore hidden.
    /// </summary>
    public static bool Applies(LicenseStatus status)
        => status.HasIdentity
            && LicenseReminderPolicy.RequiresValidation(status.Plan, status.Features.Count);
}
