using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Abrechnungs-Berechtigungen: greifen nur <b>serververwaltet</b> ([[security-access]]);
/// im Einzel-Workspace bleiben sie offen.
/// </summary>
public static class BillingAccess
{
    /// <summary>
    /// Sicher, wenn Leistungssätze / Betrag einsehbar ist: Einzel-Workspace oder ein
    /// Server-Login mit der entsprechenden Berechtigung (auch aus älteren Feldbits).
    /// </summary>
    public static async Task<bool> CanViewAmountsAsync(IDataStore store)
    {
        var settings = await store.GetSettingsAsync();
        // A missing server user ID means a single workspace, where every billing permission is
        // granted.
        if (settings.ServerUserId is null) return true;
        // Settings are read on every call, so a permission change applies to the next check.
        // Legacy bits are decoded into the current permission set.
        var permissions = AdminPermission.FromLegacyBits(settings.ServerPermissions);
        return AdminPermissions.Has(permissions, AdminPermission.BillingViewAmounts);
    }

    /// <summary>
    /// Sicher, wenn Leistungssätze/Vereinbarungen verwaltet werden dürfen: Einzel-
    /// Workspace, oder ein berechtigter Admin ([[bill-to-employer-business]]).
    /// </summary>
    public static async Task<bool> CanManageRatesAsync(IDataStore store)
    {
        var settings = await store.GetSettingsAsync();
        // The same rule applies here: without a server login, managing rates is always allowed.
        if (settings.ServerUserId is null) return true;
        var permissions = AdminPermission.FromLegacyBits(settings.ServerPermissions);
        return AdminPermissions.Has(permissions, AdminPermission.BillingManageRateAgreements);
    }
}
