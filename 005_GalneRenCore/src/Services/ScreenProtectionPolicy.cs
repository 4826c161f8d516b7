/*
 * Turns a server-managed setting into workspace screen-protection flags and answers whether
 * protection applies. Values are normalized to "true" or "false", and Apply records the server's
 * choice. Enforcement only counts while the workspace is bound to a server.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

public static class ScreenProtectionPolicy
{
    public const string ManagedKey = "ScreenProtectionEnforced";
    public const string ValueEnforced = "true";
    public const string ValueNotEnforced = "false";

    public static readonly string[] Values = [ValueEnforced, ValueNotEnforced];

    public static bool TryNormalize(string? value, out string normalized)
    {
        // The value is trimmed and lowercased, so " YES " normalizes to "true" and "Off" to
        // "false". Null or unrecognized text returns false with an empty result.
        switch ((value ?? string.Empty).Trim().ToLowerInvariant())
        {
            case ValueEnforced or "yes" or "ja" or "on" or "1":
                normalized = ValueEnforced;
                return true;
            case ValueNotEnforced or "no" or "nein" or "off" or "0":
                normalized = ValueNotEnforced;
                return true;
            default:
                normalized = string.Empty;
                return false;
        }
    }

    public static bool IsEnforcedValue(string? value)
    {
        return TryNormalize(value, out var n) && n == ValueEnforced;
    }

    public static bool Apply(WorkspaceSettings settings, IEnumerable<KeyValuePair<string, string>> managed)
    {
        var enforced = false;
        // The key is matched case-sensitively and the last matching entry wins. With no matching
        // entry, protection is not enforced.
        foreach (var kv in managed)
        {
            if (!string.Equals(kv.Key, ManagedKey, StringComparison.Ordinal))
            {
                continue;
            }

            enforced = IsEnforcedValue(kv.Value);
        }

        settings.ServerEnforcesScreenProtection = enforced;
        // Enforcement switches the user's hide option on, but lifting it leaves that option as it
        // was.
        if (enforced)
        {
            settings.HideSensitiveInAppSwitcher = true;
        }

        return enforced;
    }

    public static bool IsEnforced(WorkspaceSettings settings)
    {
        return settings.ServerBinding == ServerBindingState.Bound
            && settings.ServerEnforcesScreenProtection;
    }

    public static bool IsActive(WorkspaceSettings settings)
    {
        return settings.HideSensitiveInAppSwitcher || IsEnforced(settings);
    }

    public static bool Resolve(WorkspaceSettings settings, bool userChoice)
    {
        return userChoice || IsEnforced(settings);
    }
}
