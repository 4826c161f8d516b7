/*
 * Turns a user's support input into a draft request and gates it against a list of protected terms
 * before it can be sent. Compose validates the title, description and reply address, searches the
 * raw inputs for protected terms, renders a sectioned body by request kind, stamps a random
 * reference, and then searches the rendered body again. Any problem returns a result with no
 * draft. Revise runs the edited subject and body of an existing draft through the same term check
 * and keeps everything else. TechnicalFields flattens a draft's metadata into named key/value
 * pairs.
 */
using GalneRen.Core.Security;

namespace GalneRen.Core.Support;

/// <summary>
/// SecurityFields is filled only for Security requests; Revise copies the draft with `with`, so
/// Kind, Reference, ReplyEmail, Context, ComposedAt and SecurityFields survive edits unchanged.
/// </summary>
public sealed record SupportRequestDraft(
    SupportRequestKind Kind,
    string Reference,
    string Subject,
    string Body,
    string ReplyEmail,
    SupportRequestContext Context,
    DateTimeOffset ComposedAt,
    SupportSecurityFields? SecurityFields = null)
{
    /// <summary>
    /// Rebuilt on every read from the current draft, so a revised draft yields the same entries;
    /// Subject and Body are not among them.
    /// </summary>
    public IReadOnlyList<SupportTechnicalField> TechnicalFields =>
        SupportRequestComposer.TechnicalFields(this);
}

public sealed record SupportRequestResult(
    SupportRequestDraft? Draft,
    IReadOnlyList<SupportRequestProblem> Problems)
{
    /// <summary>
    /// A rejected result always has a null draft, so it is never accepted; a draft paired with any
    /// problem would also count as not accepted.
    /// </summary>
    public bool Accepted => Draft is not null && Problems.Count == 0;

    public static SupportRequestResult Rejected(params SupportRequestProblem[] problems) =>
        new(null, problems);
}

/// <summary>
/// Composes a support request into technical text and re-checks it before
/// anything may leave the device: a protected term means composition fails
/// closed.
/// </summary>
public static class SupportRequestComposer
{
    public const string SecurityRecipient = "security@vendor.example";
    public const string DefaultRecipient = "focusfamily@vendor.example";

    /// <summary>
    /// The subject limit applies in both paths; MaxBodyLength is enforced only by Revise, while
    /// Compose caps each rendered section at 4000 characters instead.
    /// </summary>
    public const int MaxSubjectLength = 160;
    public const int MaxBodyLength = 16000;
    public const int MaxReplyEmailLength = 120;

    /// <summary>
    /// Keys naming the entries returned by TechnicalFields.
    /// </summary>
    public const string FieldReference = "reference";
    public const string FieldKind = "kind";
    public const string FieldReplyEmail = "replyEmail";
    public const string FieldSurface = "surface";
    public const string FieldProductVersion = "productVersion";
    public const string FieldBuild = "build";
    public const string FieldPlatform = "platform";
    public const string FieldOsVersion = "osVersion";
    public const string FieldDeviceModel = "deviceModel";
    public const string FieldCulture = "culture";
    public const string FieldServerVersion = "serverVersion";
    public const string FieldServerInstance = "serverInstanceId";
    public const string FieldLicence = "licenceType";
    public const string FieldFocusFamilyId = "focusFamilyId";
    public const string FieldSecurityCategory = "securityCategory";
    public const string FieldSecuritySeverity = "securitySeverity";
    public const string FieldSecurityComponent = "securityComponent";

    public static SupportRequestResult Compose(
        SupportRequestInput input,
        SupportRequestContext context,
        IReadOnlyCollection<string>? protectedTerms,
        DateTimeOffset composedAt)
    {
        // A null term list fails closed before any other check; an empty collection is not
        // rejected here.
        if (protectedTerms is null)
        {
            return SupportRequestResult.Rejected(
                new SupportRequestProblem(SupportRequestRejection.ProtectedTermsUnavailable));
        }

        // Missing or invalid inputs are gathered together so one result can report several
        // problems.
        var problems = new List<SupportRequestProblem>();
        var subject = SecurityReportSanitizer.Clip(
            SecurityReportSanitizer.Redact(input.Title), MaxSubjectLength);
        var description = Clean(input.Description);
        // A null address becomes empty, which IsReplyEmail rejects.
        var replyEmail = input.ReplyEmail?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(subject))
        {
            problems.Add(new SupportRequestProblem(SupportRequestRejection.TitleMissing));
        }

        if (string.IsNullOrWhiteSpace(description))
        {
            problems.Add(new SupportRequestProblem(SupportRequestRejection.DescriptionMissing));
        }

        if (!IsReplyEmail(replyEmail))
        {
            problems.Add(new SupportRequestProblem(SupportRequestRejection.ReplyEmailInvalid));
        }

        // Raw inputs are searched before redaction, including Steps, Expected and Benefit even
        // when the kind does not render them; the loop stops at the first hit, so at most one
        // ProtectedTermFound is reported.
        foreach (var candidate in new[] { input.Title, input.Description, input.Steps, input.Expected, input.Benefit })
        {
            var found = SecurityReportSanitizer.FindProtectedTerm(candidate, protectedTerms);
            if (found is not null)
            {
                problems.Add(new SupportRequestProblem(SupportRequestRejection.ProtectedTermFound, found));
                break;
            }
        }

        // Nothing is rendered and no reference is generated once any problem is known.
        if (problems.Count > 0)
        {
            return SupportRequestResult.Rejected(problems.ToArray());
        }

        var body = RenderBody(input, description);
        // `context with { }` stores a fresh copy of the context instance rather than the caller's
        // reference.
        var draft = new SupportRequestDraft(
            input.Kind,
            NewReference(input.Kind, composedAt),
            subject,
            body,
            replyEmail,
            context with { },
            composedAt,
            input.Kind == SupportRequestKind.Security
                ? new SupportSecurityFields(
                    input.SecurityCategory,
                    input.SecuritySeverity,
                    input.SecurityComponent)
                : null);

        // Second gate: the rendered body is searched again, and a hit discards the finished draft.
        var leaked = SecurityReportSanitizer.FindProtectedTerm(body, protectedTerms);
        return leaked is null
            ? new SupportRequestResult(draft, Array.Empty<SupportRequestProblem>())
            : SupportRequestResult.Rejected(
                new SupportRequestProblem(SupportRequestRejection.ProtectedTermFound, leaked));
    }

    /// <summary>
    /// Applies a manual revision through the same privacy gate as the original
    /// composition.  The visible reference and locked technical fields are
    /// retained; the subject and body are the only editable content.
    /// </summary>
    public static SupportRequestResult Revise(
        SupportRequestDraft draft,
        string? editedSubject,
        string? editedBody,
        IReadOnlyCollection<string>? protectedTerms)
    {
        if (protectedTerms is null)
        {
            return SupportRequestResult.Rejected(
                new SupportRequestProblem(SupportRequestRejection.ProtectedTermsUnavailable));
        }

        // Unlike Compose, each failure returns at once, so a revision result carries exactly one
        // problem; terms are checked on the raw edits before redaction.
        foreach (var candidate in new[] { editedSubject, editedBody })
        {
            var found = SecurityReportSanitizer.FindProtectedTerm(candidate, protectedTerms);
            if (found is not null)
            {
                return SupportRequestResult.Rejected(
                    new SupportRequestProblem(SupportRequestRejection.ProtectedTermFound, found));
            }
        }

        // The subject gets the same redact-then-clip-to-160 treatment as in Compose; a subject
        // that is blank after that is TitleMissing.
        var subject = SecurityReportSanitizer.Clip(
            SecurityReportSanitizer.Redact(editedSubject), MaxSubjectLength);
        if (string.IsNullOrWhiteSpace(subject))
        {
            return SupportRequestResult.Rejected(
                new SupportRequestProblem(SupportRequestRejection.TitleMissing));
        }

        // CleanBody normalises CRLF to LF and cuts at MaxBodyLength; an empty result is
        // BodyMissing, not DescriptionMissing.
        var body = CleanBody(editedBody);
        if (string.IsNullOrWhiteSpace(body))
        {
            return SupportRequestResult.Rejected(
                new SupportRequestProblem(SupportRequestRejection.BodyMissing));
        }

        // Only Subject and Body change; the edited body is kept as written rather than re-rendered
        // into sections.
        return new SupportRequestResult(
            draft with { Subject = subject, Body = body },
            Array.Empty<SupportRequestProblem>());
    }

    /// <summary>A contact address within the length limit.</summary>
    public static bool IsReplyEmail(string? value) =>
        !string.IsNullOrWhiteSpace(value)
        && value.Trim().Length <= MaxReplyEmailLength
        && SecurityReportSanitizer.LooksLikeContactAddress(value);

    /// <summary>
    /// Entries are listed in a fixed order, with the three security entries appended last.
    /// </summary>
    public static IReadOnlyList<SupportTechnicalField> TechnicalFields(SupportRequestDraft draft)
    {
        var context = draft.Context;
        var fields = new List<SupportTechnicalField>
        {
            new(FieldReference, draft.Reference),
            new(FieldKind, draft.Kind.ToString()),
            new(FieldReplyEmail, draft.ReplyEmail),
            new(FieldSurface, context.Surface.ToString()),
            new(FieldProductVersion, context.ProductVersion),
            new(FieldBuild, context.Build),
            new(FieldPlatform, context.Platform),
            new(FieldOsVersion, context.OsVersion),
            new(FieldDeviceModel, context.DeviceModel),
            new(FieldCulture, context.Culture),
            new(FieldServerVersion, context.ServerVersion),
            new(FieldServerInstance, context.ServerInstanceId),
            new(FieldLicence, context.LicenceType),
            new(FieldFocusFamilyId, context.FocusFamilyId)
        };

        // Security entries need both the Security kind and non-null SecurityFields; their values
        // are emitted via ToString.
        if (draft.Kind == SupportRequestKind.Security
            && draft.SecurityFields is { } security)
        {
            fields.Add(new SupportTechnicalField(
                FieldSecurityCategory, security.Category.ToString()));
            fields.Add(new SupportTechnicalField(
                FieldSecuritySeverity, security.Severity.ToString()));
            fields.Add(new SupportTechnicalField(
                FieldSecurityComponent, security.Component.ToString()));
        }

        // Entries whose value is null, empty or whitespace are dropped, so an absent device model
        // or an empty reply address leaves no key at all.
        return [.. fields.Where(field => !string.IsNullOrWhiteSpace(field.Value))];
    }

    private static string RenderBody(SupportRequestInput input, string description)
    {
        var body = new System.Text.StringBuilder();

        // Kind picks the headings; Security omits Expected and Benefit, and any kind not listed
        // gets a single Message section.
        switch (input.Kind)
        {
            case SupportRequestKind.Security:
                Section(body, "Beschreibung / Description", description);
                Section(body, "Schritte zum Nachvollziehen / Steps to reproduce", Clean(input.Steps));
                break;
            case SupportRequestKind.Bug:
                Section(body, "Was ist passiert? / What happened?", description);
                Section(body, "Schritte zum Nachvollziehen / Steps to reproduce", Clean(input.Steps));
                Section(body, "Erwartetes Verhalten / Expected behaviour", Clean(input.Expected));
                break;
            case SupportRequestKind.Feature:
                Section(body, "Anliegen und Anwendungsfall / Request and use case", description);
                Section(body, "Nutzen im Arbeitsalltag / Benefit in daily work", Clean(input.Benefit));
                break;
            default:
                Section(body, "Nachricht / Message", description);
                break;
        }

        // TrimEnd drops the trailing newline left by the last AppendLine.
        return body.ToString().TrimEnd();
    }

    private static void Section(System.Text.StringBuilder body, string heading, string text)
    {
        // Blank sections are skipped entirely, so a Bug report with no steps has only two
        // sections.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // A blank line separates sections but is not placed before the first.
        if (body.Length > 0)
        {
            body.AppendLine();
        }

        body.AppendLine(heading);
        // The underline matches the heading length; "Nachricht / Message" has 19 characters,
        // giving 19 dashes.
        body.AppendLine(new string('-', heading.Length));
        body.AppendLine(text);
    }

    /// <summary>
    /// Each input field is redacted, then capped at 4000 characters.
    /// </summary>
    private static string Clean(string? value) =>
        SecurityReportSanitizer.Clip(SecurityReportSanitizer.Redact(value), 4000);

    private static string CleanBody(string? value)
    {
        var text = SecurityReportSanitizer.Redact(value)
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Trim();

        // A 16001-character text loses its last character; shorter text is returned unchanged.
        return text.Length <= MaxBodyLength ? text : text[..MaxBodyLength];
    }

    private static string NewReference(SupportRequestKind kind, DateTimeOffset at)
    {
        // Three-letter code per kind; every other kind maps to CON.
        var code = kind switch
        {
            SupportRequestKind.Security => "SEC",
            SupportRequestKind.Bug => "BUG",
            SupportRequestKind.Feature => "FEA",
            _ => "CON"
        };
        // Two random bytes become four uppercase hex characters, appended after the timestamp.
        var serial = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(2));

        // The timestamp is UTC, formatted with the invariant culture, giving for example
        // FF-BUG-yyyyMMdd-HHmmss-3FA0 with the date and time digits filled in.
        return $"FF-{code}-{at.ToUniversalTime().ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture)}-{serial}";
    }
}
