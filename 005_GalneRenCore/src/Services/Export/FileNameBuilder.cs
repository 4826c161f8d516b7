/*
 * Turns an export profile, a case context and an output format into a file name, plus the matching
 * extension and MIME type. Build picks one of three naming patterns from the profile's scheme, may
 * append a version suffix, and always passes the result through Sanitize before adding the
 * extension. Sanitize is public and works on its own: it drops unsafe characters, collapses
 * underscores, trims separators, falls back to a fixed name when nothing is left, and caps the
 * length.
 */
using System.Globalization;
using System.Text;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// File names per profile scheme. Invalid → sanitize (forbidden chars, no double
/// underscores, max 120 chars). File names minimize personal data; the full name stays
/// inside the document.
/// </summary>
public static class FileNameBuilder
{
    /// <summary>
    /// Supplies every value a naming pattern or template placeholder can use. Missing values become
    /// "Fall" in the fixed patterns and an empty string in templates.
    /// </summary>
    public sealed record Context(
        string? CaseReference,
        string? CaseAlias,
        string DocumentTypeId,
        DateOnly Date,
        DateOnly? PeriodFrom = null,
        DateOnly? PeriodTo = null,
        string? WorkerInitials = null,
        string? ProviderCode = null,
        int Version = 1);

    /// <summary>
    /// The 120-character cap applies to the stem only. The extension is appended after Sanitize, so
    /// the full name can exceed 120 characters.
    /// </summary>
    public static string Build(ExportProfile profile, Context ctx, ExportFormat format, bool includeVersion)
    {
        // The default pattern with a null CaseReference and type "final-report" yields
        // "Fall_final-report_" followed by the ISO date. The alias scheme prefers CaseAlias, then
        // CaseReference, then "Fall".
        var raw = profile.FileNameScheme switch
        {
            FileNameScheme.CaseAlias => $"{ctx.CaseAlias ?? ctx.CaseReference ?? "Fall"}_{ctx.DocumentTypeId}_{Iso(ctx.Date)}",
            FileNameScheme.ProviderTemplate => ApplyTemplate(profile.FileNameTemplate ?? "{CaseReference}_{DocumentType}_{Date}", ctx),
            _ => $"{ctx.CaseReference ?? "Fall"}_{ctx.DocumentTypeId}_{Iso(ctx.Date)}",
        };

        // Version 1 never gets a suffix, even when requested. Version 3 adds "_v3".
        if (includeVersion && ctx.Version > 1)
        {
            raw += $"_v{ctx.Version}";
        }

        return Sanitize(raw) + "." + Extension(format);
    }

    /// <summary>
    /// Ink is written as JSON, so both share the "json" extension. Unlisted formats fall back to
    /// "bin".
    /// </summary>
    public static string Extension(ExportFormat f) => f switch
    {
        ExportFormat.Pdf => "pdf",
        ExportFormat.Docx => "docx",
        ExportFormat.Xlsx => "xlsx",
        ExportFormat.Csv => "csv",
        ExportFormat.Json => "json",
        ExportFormat.Png => "png",
        ExportFormat.Ink => "json",
        _ => "bin",
    };

    /// <summary>
    /// Mirrors Extension case by case; unlisted formats map to the generic binary type.
    /// </summary>
    public static string MimeType(ExportFormat f) => f switch
    {
        ExportFormat.Pdf => "application/pdf",
        ExportFormat.Docx => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ExportFormat.Xlsx => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ExportFormat.Csv => "text/csv",
        ExportFormat.Json => "application/json",
        ExportFormat.Png => "image/png",
        ExportFormat.Ink => "application/json",
        _ => "application/octet-stream",
    };

    /// <summary>
    /// Replacement is literal and done in sequence. A placeholder not listed here keeps its text,
    /// and Sanitize later strips only the braces, so "{Foo}" ends up as "Foo". Empty values can
    /// leave stray underscores, which Sanitize collapses or trims.
    /// </summary>
    private static string ApplyTemplate(string template, Context c)
        => template
            .Replace("{CaseReference}", c.CaseReference ?? string.Empty)
            .Replace("{CaseAlias}", c.CaseAlias ?? string.Empty)
            .Replace("{DocumentType}", c.DocumentTypeId)
            .Replace("{Date}", Iso(c.Date))
            .Replace("{PeriodFrom}", c.PeriodFrom is { } pf ? Iso(pf) : string.Empty)
            .Replace("{PeriodTo}", c.PeriodTo is { } pt ? Iso(pt) : string.Empty)
            .Replace("{WorkerInitials}", c.WorkerInitials ?? string.Empty)
            .Replace("{ProviderCode}", c.ProviderCode ?? string.Empty)
            .Replace("{Version}", c.Version.ToString(CultureInfo.InvariantCulture));

    private static string Iso(DateOnly d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static string Sanitize(string raw)
    {
        var sb = new StringBuilder(raw.Length);
        // Outer whitespace is trimmed first, so it never turns into leading or trailing
        // underscores.
        foreach (var ch in raw.Trim())
        {
            // Drops path separators, wildcard and quoting characters, braces, "%", "&", "#" and
            // control characters without any replacement, so "AZ 12/3" becomes "AZ_123".
            if (ch is '/' or '\\' or ':' or '*' or '?' or '"' or '<' or '>' or '|' or '{' or '}' or '%' or '&' or '#' || char.IsControl(ch))
            {
                continue;
            }

            sb.Append(ch == ' ' || ch == '\t' ? '_' : ch);
        }

        var name = sb.ToString();
        // A single Replace pass turns "___" into "__", so it repeats until no doubled underscore
        // remains.
        while (name.Contains("__", StringComparison.Ordinal))
        {
            name = name.Replace("__", "_");
        }

        // Removes separators left at either end, for example by an empty leading template value.
        name = name.Trim('_', '.', '-');
        if (name.Length == 0)
        {
            name = "Dokument";
        }

        // After the trim above, the first character is never '_', '.' or '-', so trimming the cut
        // end cannot leave an empty name. The result may be shorter than 120 characters.
        if (name.Length > 120)
        {
            name = name[..120].TrimEnd('_', '.', '-');
        }

        return name;
    }
}
