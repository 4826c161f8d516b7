using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// The text a client signs for (case, appointment and every time entry with date, times,
/// minutes and activity) and the hash that binds that text to the signature image.
/// </summary>
public static class SignatureSummary
{
    /// <summary>
    /// One line per entry in the given order, then the total. Dates and times use the invariant
    /// form, so the same entries always give the same text.
    /// </summary>
    public static string Build(string? caseAlias, Appointment? appointment, IReadOnlyList<WorkTimeEntry> entries,
        IReadOnlyDictionary<Guid, string> activityNames)
    {
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(activityNames);
        var text = new StringBuilder();
        if (!string.IsNullOrWhiteSpace(caseAlias))
            text.AppendLine(CoreStrings.Get("Sig_Case") + ": " + caseAlias.Trim());
        if (appointment is not null)
            text.AppendLine(CoreStrings.Get("Sig_Appointment") + ": "
                + appointment.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + " "
                + appointment.PlannedStart.ToString("HH:mm", CultureInfo.InvariantCulture));
        foreach (var entry in entries)
        {
            var line = new StringBuilder(entry.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            if (entry.StartTime is { } start)
            {
                line.Append(' ').Append(start.ToString("HH:mm", CultureInfo.InvariantCulture));
                if (entry.EndTime is { } end) line.Append('–').Append(end.ToString("HH:mm", CultureInfo.InvariantCulture));
            }
            line.Append(" · ").Append(CoreStrings.Format("Sig_MinutesFormat", entry.Minutes));
            if (entry.ActivityTypeId is { } typeId && activityNames.TryGetValue(typeId, out var name) && !string.IsNullOrWhiteSpace(name))
                line.Append(" · ").Append(name.Trim());
            if (!string.IsNullOrWhiteSpace(entry.ActivityDescription))
                line.Append(" · ").Append(entry.ActivityDescription.Trim());
            text.AppendLine(line.ToString());
        }
        text.Append(CoreStrings.Get("Sig_Total")).Append(": ").Append(CoreStrings.Format("Sig_MinutesFormat", entries.Sum(e => e.Minutes)));
        return text.ToString();
    }

    /// <summary>SHA-256 (hex) over the summary text (UTF-8) followed by the image bytes.</summary>
    public static string Hash(string summary, ReadOnlySpan<byte> image)
    {
        ArgumentNullException.ThrowIfNull(summary);
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        hash.AppendData(Encoding.UTF8.GetBytes(summary));
        hash.AppendData(image);
        return Convert.ToHexString(hash.GetHashAndReset());
    }
}
