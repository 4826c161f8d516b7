using System.Globalization;
using System.Text;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>One token a template may use — its name and how it is rendered
/// (<paramref name="Kind" />: checkbox, signature image or text).</summary>
public sealed record TemplatePlaceholder(
    string Token,
    TemplatePlaceholderKind Kind = TemplatePlaceholderKind.Text)
{
    /// <summary>
    /// Boolean tokens such as <c>{{Const.Checked}}</c> / <c>{{Report.IsDraft}}</c> /
    /// <c>{{Report.IsFinal}}</c> render as checkboxes
    /// (see <see cref="TemplatePlaceholders.IsTruthy" />).
    /// </summary>
    public bool IsBoolean => Kind == TemplatePlaceholderKind.Boolean;

    /// <summary>Image tokens render as signature pictures.</summary>
    public bool IsSignatureImage => Kind == TemplatePlaceholderKind.SignatureImage;
}

/// <summary>
/// Closed vocabulary of template tokens and the resolution of their values
/// for a document.
/// </summary>
public static class TemplatePlaceholders
{
    /// <summary>
    /// Dates use the de-DE culture explicitly so the output does not follow the machine's current
    /// culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Closed vocabulary: each token with its kind.
    /// <c>Report.IsDraft</c> / <c>Report.IsFinal</c> and <c>Const.Checked</c>
    /// are checkbox placeholders (truthy map value = filled box, falsy = empty
    /// box); the signature placeholders are images.</summary>
    public static IReadOnlyList<TemplatePlaceholder> All { get; } = new[]
    {
        new TemplatePlaceholder("Title"),
        new TemplatePlaceholder("Case.Reference"),
        new TemplatePlaceholder("Case.Alias"),
        new TemplatePlaceholder("Provider.Name"),
        new TemplatePlaceholder("Provider.Address"),
        new TemplatePlaceholder("Provider.Contact"),
        // The whole sender stack — organization name, address and contact — as one
        // placeholder, one non-empty line each, joined with "\n".
        new TemplatePlaceholder("Provider.Block"),
        new TemplatePlaceholder("Worker.Name"),
        new TemplatePlaceholder("Report.Date"),
        new TemplatePlaceholder("Report.Today"),
        new TemplatePlaceholder("Report.PeriodFrom"),
        new TemplatePlaceholder("Report.PeriodTo"),
        new TemplatePlaceholder("Report.Version"),
        new TemplatePlaceholder("Report.IsDraft", TemplatePlaceholderKind.Boolean),
        new TemplatePlaceholder("Report.IsFinal", TemplatePlaceholderKind.Boolean),
        new TemplatePlaceholder("Template.Version"),
        // All sections, each as heading followed by its text.
        new TemplatePlaceholder("Content"),
        new TemplatePlaceholder("Const.Checked", TemplatePlaceholderKind.Boolean),
        new TemplatePlaceholder("Signature.Practitioner", TemplatePlaceholderKind.SignatureImage),
        new TemplatePlaceholder("Signature.PractitionerName"),
        new TemplatePlaceholder("Signature.PractitionerDate"),
        new TemplatePlaceholder("Signature.Guardian1", TemplatePlaceholderKind.SignatureImage),
        new TemplatePlaceholder("Signature.Guardian1Name"),
        new TemplatePlaceholder("Signature.Guardian1Date"),
        new TemplatePlaceholder("Signature.Guardian2", TemplatePlaceholderKind.SignatureImage),
        new TemplatePlaceholder("Signature.Guardian2Name"),
        new TemplatePlaceholder("Signature.Guardian2Date")
    };

    /// <summary>The tokens alone, in <see cref="All" /> order.</summary>
    public static IReadOnlyList<string> Tokens { get; } = All.Select(p => p.Token).ToList();

    /// <summary><c>Section:</c> token prefix — the remainder is the section heading.</summary>
    public const string SectionPrefix = "Section:";

    /// <summary><see cref="TemplatePlaceholderKind.Boolean" /> value for a ticked box.</summary>
    public const string CheckedValue = "X";

    /// <summary>
    /// These strings must match the tokens in All exactly; IsKnown and IsBooleanToken read All,
    /// while BuildMap keys use these constants.
    /// </summary>
    public const string Title = "Title";
    public const string CaseReference = "Case.Reference";
    public const string CaseAlias = "Case.Alias";
    public const string ProviderName = "Provider.Name";
    public const string ProviderAddress = "Provider.Address";
    public const string ProviderContact = "Provider.Contact";
    /// <summary>The whole sender stack — name, address and contact — one line each.</summary>
    public const string ProviderBlock = "Provider.Block";
    public const string WorkerName = "Worker.Name";
    public const string ReportDate = "Report.Date";
    public const string ReportToday = "Report.Today";
    public const string ReportPeriodFrom = "Report.PeriodFrom";
    public const string ReportPeriodTo = "Report.PeriodTo";
    public const string ReportVersion = "Report.Version";
    public const string ReportIsDraft = "Report.IsDraft";
    public const string ReportIsFinal = "Report.IsFinal";
    public const string TemplateVersion = "Template.Version";
    public const string Content = "Content";
    public const string ConstChecked = "Const.Checked";

    /// <summary>True when <paramref name="token" /> is part of the vocabulary
    /// (closed list <see cref="Tokens" /> plus the open <c>Section:</c> prefix).</summary>
    public static bool IsKnown(string token)
        => !string.IsNullOrWhiteSpace(token)
           && (token.StartsWith(SectionPrefix, StringComparison.OrdinalIgnoreCase)
               || Tokens.Contains(token, StringComparer.OrdinalIgnoreCase));

    /// <summary>True for checkbox tokens (Kind = Boolean).</summary>
    public static bool IsBooleanToken(string token)
        => !string.IsNullOrWhiteSpace(token)
           && All.Any(p => p.IsBoolean && string.Equals(p.Token, token, StringComparison.OrdinalIgnoreCase));

    /// <summary>True for signature image tokens.</summary>
    public static bool IsSignatureImageToken(string token)
        => PdfSignaturePlaceholders.IsImage(token);

    /// <summary>The report's signature for a template slot — the
    /// practitioner's for <see cref="PdfSignatureSlot.Practitioner" />, the
    /// other signatures in order for the client slots; null when there is none.</summary>
    public static SignatureField? SignatureFor(IReadOnlyList<SignatureField>? signatures, PdfSignatureSlot slot)
    {
        // A null or empty list means every slot resolves to null, and its name and date tokens
        // become empty.
        if (signatures is null || signatures.Count == 0) return null;
        if (slot == PdfSignatureSlot.Practitioner)
            return signatures.FirstOrDefault(s => s.Role == DocumentSignerRole.Practitioner);
        // Client slots take the non-practitioner signatures in list order, so reordering the list
        // swaps Guardian1 and Guardian2.
        var clients = signatures.Where(s => s.Role != DocumentSignerRole.Practitioner).ToList();
        // Every slot other than Practitioner and Guardian1 maps to index 1; with one client
        // signature, Guardian1 gets it and Guardian2 stays empty.
        var index = slot == PdfSignatureSlot.Guardian1 ? 0 : 1;
        return index < clients.Count ? clients[index] : null;
    }

    /// <summary>
    /// The document's resolved placeholder values, keyed exactly as the tokens
    /// are written in templates. <paramref name="templateVersion" /> is the
    /// stored template's version number. Dates render as dd.MM.yyyy in
    /// de-DE.
    /// </summary>
    public static Dictionary<string, string> BuildMap(DocumentModel model, string templateVersion)
    {
        // Case-insensitive keys let templates write tokens in any casing, in line with IsKnown.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [Title] = model.Title,
            [CaseReference] = model.Metadata.CaseReference ?? string.Empty,
            [CaseAlias] = model.Metadata.CaseAlias?.Trim() ?? string.Empty,
            [ProviderName] = model.Branding?.OrganizationName ?? string.Empty,
            [ProviderAddress] = model.Branding?.Address ?? string.Empty,
            [ProviderContact] = model.Branding?.Contact ?? string.Empty,
            [ProviderBlock] = ProviderBlockText(model.Branding),
            [WorkerName] = model.Metadata.Author ?? string.Empty,
            [ReportDate] = model.Date.ToString("dd.MM.yyyy", De),
            [ReportToday] = DateTime.Today.ToString("dd.MM.yyyy", De),
            [ReportPeriodFrom] = model.PeriodFrom?.ToString("dd.MM.yyyy", De) ?? string.Empty,
            [ReportPeriodTo] = model.PeriodTo?.ToString("dd.MM.yyyy", De) ?? string.Empty,
            [ReportVersion] = model.Metadata.DocumentVersion.ToString(CultureInfo.InvariantCulture),
            [ReportIsDraft] = model.Status == DocumentStatusLevel.Draft ? CheckedValue : string.Empty,
            [ReportIsFinal] = model.Status != DocumentStatusLevel.Draft ? CheckedValue : string.Empty,
            [TemplateVersion] = templateVersion,
            [Content] = string.Join("\n\n", model.Sections.Select(s => s.Heading + "\n" + SectionText(s))),
            [ConstChecked] = CheckedValue
        };
        // Image placeholders get an empty text value; the name and date of the
        // signature behind each slot feed the textual tokens.
        foreach (var slot in PdfSignaturePlaceholders.Slots)
        {
            // Every slot gets all three keys even without a signature, so a template's signature
            // tokens resolve to empty text rather than being unknown.
            var signature = SignatureFor(model.Signatures, slot);
            map[PdfSignaturePlaceholders.Token(slot, PdfSignaturePart.Image)] = string.Empty;
            map[PdfSignaturePlaceholders.Token(slot, PdfSignaturePart.Name)] = signature?.Name?.Trim() ?? string.Empty;
            // The signing time is converted to local time before formatting, so the date shown can
            // differ from the UTC date near midnight.
            map[PdfSignaturePlaceholders.Token(slot, PdfSignaturePart.Date)] =
                signature?.SignedAt is { } signedAt ? signedAt.ToLocalTime().ToString("dd.MM.yyyy", De) : string.Empty;
        }
        // Section keys are written after the fixed tokens; a repeated heading overwrites the
        // earlier section's value, so the last one wins.
        foreach (var section in model.Sections)
            map[SectionPrefix + section.Heading] = SectionText(section);
        return map;
    }

    /// <summary>
    /// The <see cref="ProviderBlock" /> value: organization name, address and
    /// contact, one trimmed non-empty line each, joined with <c>\n</c>.
    /// </summary>
    private static string ProviderBlockText(DocumentBranding? branding)
    {
        // Blank parts are skipped, so a missing address leaves no empty line; name "A" and contact
        // "C" give "A\nC".
        if (branding is null) return string.Empty;
        var lines = new[] { branding.OrganizationName, branding.Address, branding.Contact }
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Select(l => l.Trim());
        return string.Join("\n", lines);
    }

    /// <summary>
    /// The value a placeholder resolves to — normalised before the lookup;
    /// empty for an unknown token.
    /// </summary>
    public static string Resolve(IReadOnlyDictionary<string, string> map, string placeholder)
    {
        // The lookup uses the normalised form, so decorated and bare spellings of a token reach
        // the same entry; a null normalisation counts as unknown.
        var key = PdfFormMapping.NormalizePlaceholder(placeholder);
        if (key is null) return string.Empty;
        return map.TryGetValue(key, out var value) ? value : string.Empty;
    }

    /// <summary>
    /// True when a value counts as ticked: any text that is not empty and not
    /// one of the explicitly falsy markers.
    /// </summary>
    public static bool IsTruthy(string? value)
    {
        // Whitespace counts as unticked; other values are trimmed before matching, so " no " is
        // falsy and any other text, such as CheckedValue, is truthy.
        if (string.IsNullOrWhiteSpace(value)) return false;
        return !FalsyValues.Contains(value.Trim());
    }

    /// <summary>
    /// Values that count as unticked, compared case-insensitively.
    /// </summary>
    private static readonly HashSet<string> FalsyValues = new(StringComparer.OrdinalIgnoreCase)
    {
        "0", "false", "off", "no", "nein", "non", "-", "[ ]", "[]"
    };

    /// <summary>
    /// Section body as plain text: paragraphs, bullet items, key/value pairs
    /// and table rows, one line each.
    /// </summary>
    public static string SectionText(DocumentSection section)
    {
        var sb = new StringBuilder();
        foreach (var block in section.Blocks)
        {
            switch (block)
            {
                case ParagraphBlock p:
                    // AppendLine uses Environment.NewLine, so the line breaks inside a section
                    // differ from the "\n" used between sections.
                    sb.AppendLine(p.Text);
                    break;
                case BulletListBlock b:
                    // Bullet items are prefixed with "• " so list items stay recognisable in plain
                    // text.
                    foreach (var item in b.Items) sb.AppendLine("• " + item);
                    break;
                case KeyValueBlock kv:
                    foreach (var (k, v) in kv.Pairs) sb.AppendLine($"{k}: {v}");
                    break;
                case TableBlock t:
                    // Cells are joined with " | "; an empty row still produces an empty line.
                    foreach (var row in t.Rows) sb.AppendLine(string.Join(" | ", row));
                    break;
            }
        }
        // TrimEnd removes the final line break, and trailing whitespace on the last line with it,
        // so joining sections adds no extra blank lines.
        return sb.ToString().TrimEnd();
    }
}
