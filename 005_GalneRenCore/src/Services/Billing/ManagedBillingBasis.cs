using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Reads and updates the billing basis snapshot delivered by the server. Local workspace settings remain the
/// fallback whenever a server basis key is absent or cannot be parsed.
/// </summary>
public static class ManagedBillingBasis
{
    public static BillingBasis? For(WorkspaceSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Only a bound workspace uses the snapshot; otherwise a retained snapshot must not override the local settings.
        return settings.ServerBinding == ServerBindingState.Bound
            ? BillingBasisKeys.Deserialize(settings.ManagedBillingBasisJson)
            : null;
    }

    public static bool Apply(WorkspaceSettings settings, IEnumerable<KeyValuePair<string, string>> managedValues)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(managedValues);
        // Non-billing keys are dropped first. If nothing valid remains, the stored snapshot is
        // cleared to null.
        var normalized = BillingBasisKeys.Serialize(BillingBasisKeys.FromValues(
            managedValues.Where(kv => BillingBasisKeys.IsBillingKey(kv.Key))));
        // Returns false when the normalized snapshot is unchanged, so callers persist only real
        // changes. Ordinal comparison works because serialization of the same values is
        // deterministic.
        if (string.Equals(normalized, settings.ManagedBillingBasisJson, StringComparison.Ordinal)) return false;
        settings.ManagedBillingBasisJson = normalized;
        return true;
    }

    /// <summary>
    /// The managed tax mode wins for bound workspaces. The local integer is clamped to 0–3, so an
    /// out-of-range stored value maps to the nearest bound.
    /// </summary>
    public static EInvoiceTaxMode EffectiveTaxMode(WorkspaceSettings settings)
        => For(settings)?.TaxMode is { } managed
            ? managed
            : (EInvoiceTaxMode)Math.Clamp(settings.InvoiceTaxMode, 0, 3);

    /// <summary>The server's billing basis sets the tax mode, so the local choice does not apply.</summary>
    public static bool TaxModeManaged(WorkspaceSettings settings) => For(settings)?.TaxMode is not null;
}
