using System.Text;
using GalneRen.Core.Support;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Builds the support mail for the default mail app. The subject line is
/// <c>[REF] subject</c>, escaped with <see cref="Uri.EscapeDataString"/>.
/// The mail is COMPOSED, never sent by the app — success means "draft prepared".
/// </summary>
public static class SupportMail
{
    public const string SecurityAddress = "security@mail.example";
    public const string SupportAddress = "support@mail.example";

    /// <summary>mailto: URLs this long still opened in every tested mail app; beyond it the
    /// body is shortened.</summary>
    public const int MaxMailtoLength = 1900;

    public static string AddressFor(SupportRequestKind kind) => kind switch
    {
        SupportRequestKind.Security => SecurityAddress,
        _ => SupportAddress,
    };

    public static bool IsSupportAddress(string address) =>
        string.Equals(address, SecurityAddress, StringComparison.OrdinalIgnoreCase)
        || string.Equals(address, SupportAddress, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The reference stays in brackets at the start of the subject, so it survives in the mail
    /// thread's subject.
    /// </summary>
    public static string Subject(SupportRequestDraft draft) => $"[{draft.Reference}] {draft.Subject}";

    public static string PlainText(SupportRequestDraft draft)
    {
        var sb = new StringBuilder();
        // One "Key: Value" line per technical field, then a blank line, then the user's text.
        foreach (var field in draft.TechnicalFields)
            sb.Append(field.Key).Append(": ").AppendLine(field.Value);
        sb.AppendLine();
        sb.Append(draft.Body);
        return sb.ToString();
    }

    /// <summary>Subject + mail text exactly as shown in the preview and copied — ONE complete,
    /// uncut draft.</summary>
    public static string FullText(SupportRequestDraft draft) =>
        Subject(draft) + Environment.NewLine + Environment.NewLine + PlainText(draft);

    /// <param name="maxLength">test seam; production uses <see cref="MaxMailtoLength"/>.</param>
    public static string MailtoUrl(SupportRequestDraft draft, int maxLength = MaxMailtoLength)
    {
        var prefix = "mailto:" + AddressFor(draft.Kind) + "?subject=" + Uri.EscapeDataString(Subject(draft)) + "&body=";
        // Line breaks become a single LF, so the escaped body is shorter and the same on every
        // platform.
        var body = PlainText(draft).Replace("\r\n", "\n");
        var escaped = Uri.EscapeDataString(body);
        // Each round keeps 90% of the body and appends "\n…"; 1000 characters become 900, then
        // 810. The prefix is never cut, so an overlong prefix empties the body.
        while (prefix.Length + escaped.Length > maxLength && body.Length > 0)
            escaped = Uri.EscapeDataString((body = body[..(body.Length * 9 / 10)]) + "\n…");
        return prefix + escaped;
    }
}
