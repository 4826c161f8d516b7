using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// What a client signature attests of a time entry: the signed content (fingerprint), a copy of
/// the entries as signed, and the rule that any later change to that content revokes the
/// signature.
/// </summary>
public static class SignatureGuard
{
    /// <summary>A detached copy of the entry (its stored fields only).</summary>
    public static WorkTimeEntry Snapshot(WorkTimeEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return JsonSerializer.Deserialize<WorkTimeEntry>(JsonSerializer.Serialize(entry))!;
    }

    /// <summary>Copies of the entries in the state they were signed in.</summary>
    public static List<WorkTimeEntry> Attest(IEnumerable<WorkTimeEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        return entries.Select(Snapshot).ToList();
    }

    /// <summary>
    /// SHA-256 (hex) over the signed content: case, appointment, measure, kind, activity, date,
    /// times, minutes, contact mode, description, note and trip. Signature and billing fields are
    /// not part of it.
    /// </summary>
    public static string Fingerprint(WorkTimeEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var inv = CultureInfo.InvariantCulture;
        var parts = new[]
        {
            entry.CaseId?.ToString("D"), entry.AppointmentId?.ToString("D"), entry.MeasureId?.ToString("D"),
            ((int)entry.Kind).ToString(inv), entry.ActivityTypeId?.ToString("D"),
            entry.Date.ToString("yyyy-MM-dd", inv), entry.StartTime?.ToString("HH:mm:ss", inv), entry.EndTime?.ToString("HH:mm:ss", inv),
            entry.Minutes.ToString(inv), ((int)entry.ContactMode).ToString(inv),
            entry.ActivityDescription, entry.Note, entry.TripId?.ToString("D"),
        };
        var text = string.Join("\u001F", parts.Select(p => p ?? string.Empty));
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// Revokes the signature of an edited entry whose signed content changed: the entry loses its
    /// signature link and counts as unsigned again. True when a signature was removed.
    /// </summary>
    public static bool ApplyOnEdit(WorkTimeEntry original, WorkTimeEntry edited)
    {
        ArgumentNullException.ThrowIfNull(original);
        ArgumentNullException.ThrowIfNull(edited);
        if (edited.SignatureState != SignatureState.Signed || Fingerprint(original) == Fingerprint(edited))
            return false;
        edited.SignatureId = null;
        edited.SignatureState = SignatureState.NotSigned;
        return true;
    }
}
