using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// The content stamp on an Activity report. Pure: it computes a hash of the cleartext
/// model as it stands and carries no I/O. This is a content checksum, not a cryptographic
/// signature: a third party can confirm the report is unchanged since export, but anyone
/// holding the report can recompute the hash.
/// </summary>
/// <remarks>
/// Redacted export edits the model before encoding
/// (<see cref="TextBlockerRedaction.MaskDocument"/>), so the canonical form runs over the
/// <i>masked</i> body: the hash is deterministic over the model as it would be encoded.
/// </remarks>
public static class ActivityReportStamp
{
    /// <summary>The fixed verification endpoint path.</summary>
    public const string VerifyPath = "/admin/activity-report-exports/verify";

    /// <summary>Truncates <paramref name="value"/> to whole seconds, keeping its offset.</summary>
    public static DateTimeOffset Truncate(DateTimeOffset value) =>
        new(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Offset);

    /// <summary>
    /// Stamps <paramref name="model"/> in place and returns the resulting identification.
    /// <paramref name="version"/> is 1-based; version 1 carries <paramref name="previousNumber"/>
    /// of <c>null</c>, and every later version names its immediate predecessor.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="number"/> is not a record number.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="version"/> is below 1.</exception>
    public static DocumentIdentification Apply(
        DocumentModel model, string number, int version, string? previousNumber,
        DateTimeOffset exportedAt, string? serverBaseUrl)
    {
        ArgumentNullException.ThrowIfNull(model);
        if (!ActivityReportNumbering.TryParse(number, out _))
        {
            throw new ArgumentException("Invalid record number.", nameof(number));
        }
        if (version < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(version));
        }

        // Only whole seconds enter the canonical form, so truncating here keeps the stored
        // ExportedAt equal to what was hashed; 12:00:00.750 becomes 12:00:00 with the same offset.
        var truncated = Truncate(exportedAt);
        var normalizedNumber = ActivityReportNumbering.Normalize(number);
        var provisional = new DocumentIdentification(
            normalizedNumber,
            version,
            string.IsNullOrWhiteSpace(previousNumber) ? null : ActivityReportNumbering.Normalize(previousNumber),
            truncated,
            ContentSha256: string.Empty,
            VerificationUrl: null);

        // The provisional stamp must sit on the model before hashing, because Canonicalize reads
        // number, version, predecessor and export time from it and throws when no identification
        // is present.
        model.Identification = provisional;
        var hash = ComputeContentHash(model);
        // The hash is computed with an empty ContentSha256 and a null URL; Canonicalize leaves
        // both out, so writing them back afterwards does not change the hash and Verify still
        // agrees.
        var completed = provisional with
        {
            ContentSha256 = hash,
            VerificationUrl = VerificationUrl(serverBaseUrl, normalizedNumber, hash),
        };
        model.Identification = completed;
        return completed;
    }

    /// <summary>
    /// <c>true</c> when the model still matches its own stamp — the canonical form hashed
    /// now agrees with the hash it carries. It never writes any document state.
    /// </summary>
    public static bool Verify(DocumentModel model)
    {
        var stamp = model.Identification;
        // An unstamped model or an empty hash counts as a mismatch rather than throwing, and the
        // comparison is ordinal because both sides are lowercase hex.
        return stamp is not null
            && !string.IsNullOrEmpty(stamp.ContentSha256)
            && string.Equals(ComputeContentHash(model), stamp.ContentSha256, StringComparison.Ordinal);
    }

    /// <summary>
    /// The verification URL for a stamped report: the fixed endpoint path plus the record
    /// number and the content hash as query values, on the server's base URL. Returns
    /// <c>null</c> when the server base URL is not configured or is not an absolute
    /// http(s) URL.
    /// </summary>
    public static string? VerificationUrl(string? serverBaseUrl, string number, string contentSha256)
    {
        if (string.IsNullOrWhiteSpace(serverBaseUrl)
            || !Uri.TryCreate(serverBaseUrl.Trim(), UriKind.Absolute, out var baseUri)
            || (baseUri.Scheme != Uri.UriSchemeHttps && baseUri.Scheme != Uri.UriSchemeHttp))
        {
            return null;
        }

        var origin = baseUri.GetLeftPart(UriPartial.Path).TrimEnd('/');
        // The hash is lowercase hex and needs no escaping; the number is escaped because it is
        // caller text.
        return $"{origin}{VerifyPath}?n={Uri.EscapeDataString(number)}&h={contentSha256}";
    }

    /// <summary>
    /// The SHA-256 (lowercase hex) of the model's canonical form.
    /// </summary>
    public static String ComputeContentHash(DocumentModel model) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Canonicalize(model))));

    /// <summary>
    /// The deterministic canonical form the content hash runs over: a fixed line format —
    /// not a JSON serialization configuration — so it cannot change with a library version.
    /// The model is masked first, so it canonicalizes to the body a redacted copy carries.
    /// The identification's number, version, predecessor and export time enter it; its hash
    /// and verification URL do not. Backslash, the separator, newline, carriage return and
    /// tab in value slots are escaped so a value can never forge a line. The branding
    /// emblems stay out; image and signature bytes enter as their SHA-256.
    /// </summary>
    public static string Canonicalize(DocumentModel source)
    {
        ArgumentNullException.ThrowIfNull(source);
        var identification = source.Identification
            ?? throw new InvalidOperationException("The document carries no identification.");

        // Hashing runs over the masked copy, so a redacted export and its stamp agree even though
        // the unmasked model differs.
        var document = TextBlockerRedaction.MaskDocument(source);
        var sb = new StringBuilder();
        // The leading format tag changes the hash of every report if the line format ever changes,
        // so old and new canonical forms never collide.
        Line(sb, "FFTN-CANON-1");
        Line(sb, "number", identification.Number);
        Line(sb, "version", identification.Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Line(sb, "previous", identification.PreviousNumber);
        // The export time is written in UTC, so the same instant stamped under different offsets
        // hashes the same.
        Line(sb, "exported", identification.ExportedAt.UtcDateTime.ToString(
            "yyyy-MM-ddTHH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture));
        Line(sb, "type", document.DocumentTypeId);
        Line(sb, "title", document.Title);
        Line(sb, "status", document.Status.ToString());
        Line(sb, "date", Iso(document.Date));
        // Both ends share one line; an empty slot stands for a missing end, so
        // "period||2024-01-31" differs from "period|2024-01-31|".
        Line(sb, "period", document.PeriodFrom is { } from ? Iso(from) : null,
            document.PeriodTo is { } to ? Iso(to) : null);
        Line(sb, "case-ref", document.Metadata.CaseReference);
        Line(sb, "author", document.Metadata.Author);

        if (document.Branding is { } brand)
        {
            Line(sb, "brand", brand.OrganizationName, brand.Address, brand.Contact, brand.FooterNote);
            // Emblems stay out of the hash.
        }

        foreach (var section in document.Sections)
        {
            Line(sb, "section", section.Heading);
            foreach (var block in section.Blocks)
            {
                switch (block)
                {
                    case ParagraphBlock p:
                        Line(sb, "p", p.Text);
                        break;
                    case BulletListBlock l:
                        foreach (var item in l.Items)
                        {
                            Line(sb, "li", item);
                        }
                        break;
                    case KeyValueBlock k:
                        foreach (var pair in k.Pairs)
                        {
                            Line(sb, "kv", pair.Key, pair.Value);
                        }
                        break;
                    case TableBlock t:
                        Line(sb, "table", t.Caption);
                        Line(sb, "th", [.. t.Columns]);
                        foreach (var row in t.Rows)
                        {
                            Line(sb, "tr", [.. row]);
                        }
                        break;
                    case ImageBlock i:
                        // The image enters as the SHA-256 of its bytes.
                        Line(sb, "img", Convert.ToHexStringLower(SHA256.HashData(i.Png)));
                        break;
                    case PageBreakBlock:
                        Line(sb, "pagebreak");
                        break;
                }
            }
        }

        foreach (var signature in document.Signatures)
        {
            Line(sb, "sig",
                signature.Label,
                signature.Name,
                signature.SignedAt?.UtcDateTime.ToString(
                    "yyyy-MM-ddTHH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture),
                signature.HasImage ? Convert.ToHexStringLower(SHA256.HashData(signature.ImagePng)) : null);
        }

        return sb.ToString();
    }

    private static string? Iso(DateOnly date) =>
        date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Escapes a value slot so newline and the separator cannot forge a canonical line:
    /// backslash, the <c>|</c> slot separator, newline, carriage return and tab become
    /// two-character escapes. The value is normalized to form C first.
    /// </summary>
    private static string Escape(string? value)
    {
        // Null and empty both give an empty slot, so the canonical form cannot tell them apart.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var sb = new StringBuilder(value.Length);
        // Form C makes visually identical text with composed or decomposed accents hash the same.
        var normalized = value.Normalize(NormalizationForm.FormC);
        foreach (var c in normalized)
        {
            switch (c)
            {
                // Backslash is escaped first-class so an escaped separator in a value cannot be
                // confused with a literal backslash followed by a bar.
                case '\\':
                    sb.Append("\\\\");
                    break;
                case '|':
                    sb.Append("\\|");
                    break;
                case '\n':
                    sb.Append("\\n");
                    break;
                case '\r':
                    sb.Append("\\r");
                    break;
                case '\t':
                    sb.Append("\\t");
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }

        return sb.ToString();
    }

    private static void Line(StringBuilder sb, string tag, params string?[] values)
    {
        sb.Append(tag);
        foreach (var value in values)
        {
            // Every slot is prefixed by the separator, so a tag with no values, such as
            // "pagebreak", ends straight at the newline.
            sb.Append('|').Append(Escape(value));
        }

        sb.Append('\n');
    }
}
