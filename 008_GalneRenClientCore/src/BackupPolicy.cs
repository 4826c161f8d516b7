/*
 * Decides whether a backup may be made. Unlimited callers may always back up, to any location,
 * while others get one local-device backup per seven days counted from the last stamp. ParseStamp
 * and FormatStamp turn that stamp into round-trip UTC text and back.
 */
using System.Globalization;

namespace GalneRen.Client.Core;

/// <summary>9.2 — backup-rajoite: free = 1 varmuuskopio/vko, Base = rajaton.</summary>
public readonly record struct BackupAllowance(
    bool CanCreate,
    bool Unlimited,
    BackupDestinationScope Destination,
    DateTimeOffset? NextAllowedUtc);

public static class BackupPolicy
{
    public static readonly TimeSpan FreeInterval = TimeSpan.FromDays(7);
    public const string LastFreeBackupKey = "backup.last_free_utc";

    public static BackupAllowance Evaluate(
        bool unlimited,
        DateTimeOffset? lastBackupUtc,
        DateTimeOffset nowUtc)
    {
        if (unlimited)
        {
            return new BackupAllowance(true, true, BackupDestinationScope.AnyLocation, null);
        }

        // A last stamp later than now is ignored, so the backup is allowed. Example: last on day 0
        // and now on day 3 gives next as day 7, so creation is blocked until then. At exactly day
        // 7, next equals now and creation is allowed.
        if (lastBackupUtc is { } last && last <= nowUtc)
        {
            var next = last + FreeInterval;
            if (next > nowUtc)
            {
                return new BackupAllowance(false, false, BackupDestinationScope.LocalDeviceOnly, next);
            }
        }

        return new BackupAllowance(true, false, BackupDestinationScope.LocalDeviceOnly, null);
    }

    public static DateTimeOffset? ParseStamp(string? raw)
    {
        // Null or unparseable text yields null, which Evaluate treats as no earlier backup.
        return DateTimeOffset.TryParse(
            raw,
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out var parsed)
            ? parsed
            : null;
    }

    public static string FormatStamp(DateTimeOffset value)
    {
        return value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
    }
}
