using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Sharing;

/// <summary>The intended use of sharing a work contact card, as far as the service layer is concerned.</summary>
/// <param name="Kind">Own, colleague or substitution.</param>
/// <param name="AbsentDisplayName">The name of the colleague being substituted; only for a substitution (CONC-05).</param>
/// <param name="ValidFromUtc">Start of the limited substitution window; none for an open-ended one.</param>
/// <param name="ValidUntilUtc">End of the limited substitution window; none for an open-ended one.</param>
public sealed record ContactShareContext(
    ContactShareKind Kind,
    string? AbsentDisplayName = null,
    DateTimeOffset? ValidFromUtc = null,
    DateTimeOffset? ValidUntilUtc = null);

/// <summary>
/// Builds the plain text that is shared - by email, by an authenticated messaging provider, as text for
/// a QR code or to the clipboard - and the introduction that embeds it into the surrounding message.
///
/// The plain text is the same for every channel; only the introduction differs, because the staff member
/// and the use of the card stand outside of any protocol. The version journalled afterwards drops the
/// free messages (BUILD spec § 6.12 discrepancy resolution 10).
///
/// The text deliberately contains no application link, no deep link and no attachment
/// (BUILD spec § 6.12).
/// </summary>
public static class ContactCardFormatter
{
    /// <summary>
    /// The card as plain text for the transmission paths (e-mail, messaging provider, QR code, clipboard;
    /// BUILD spec § 6.12).
    /// </summary>
    public static string ToPlainText(StaffContactCard card)
    {
        // This includes the name heading because the recipient sees no surrounding title.
        return Build(card, includeName: true);
    }

    /// <summary>
    /// The fields of the card without the name heading, for the in-app preview (title, label, subtitle and
    /// error panel are already displayed there).
    /// </summary>
    public static string ToDetailText(StaffContactCard card)
    {
        return Build(card, includeName: false);
    }

    private static string Build(StaffContactCard card, bool includeName)
    {
        ArgumentNullException.ThrowIfNull(card);
        var builder = new System.Text.StringBuilder();

        if (includeName)
        {
            // The name line is always written, even when the name is blank. DisplayName is not
            // null-checked here.
            builder.AppendLine(card.DisplayName.Trim());
        }

        if (!string.IsNullOrWhiteSpace(card.JobTitle))
        {
            builder.AppendLine(card.JobTitle.Trim());
        }

        // Only non-blank parts are joined. Both parts give "Org · Dept"; with no organisation the
        // result is just "Dept".
        var organization = string.Join(" · ", new[] { card.OrganizationName, card.Department }
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value.Trim()));
        if (organization.Length > 0)
        {
            builder.AppendLine(organization);
        }

        // A blank line always separates the heading from the fields. Any surplus at the end is
        // removed by the final TrimEnd.
        builder.AppendLine();

        AppendField(builder, "ContactCard_Phone", card.OfficePhone);
        AppendField(builder, "ContactCard_Mobile", card.MobilePhone);
        AppendField(builder, "ContactCard_Email", card.Email);
        AppendField(builder, "ContactCard_Web", card.Website);
        // Empty addresses are skipped entirely, so no label appears with an empty value.
        if (card.Address is { IsEmpty: false } address)
        {
            AppendField(builder, "ContactCard_Address", address.ToSingleLine());
        }

        var availability = AvailabilityFormatter.Describe(card.Availability);
        // The availability section appears if there are described slots or a note. Either one
        // alone is enough.
        if (availability.Count > 0 || !string.IsNullOrWhiteSpace(card.AvailabilityNote))
        {
            builder.AppendLine();
            builder.AppendLine(CoreStrings.Get("ContactCard_Availability") + ":");
            foreach (var line in availability)
            {
                builder.AppendLine(line);
            }

            if (!string.IsNullOrWhiteSpace(card.AvailabilityNote))
            {
                builder.AppendLine(card.AvailabilityNote.Trim());
            }
        }

        if (!string.IsNullOrWhiteSpace(card.EmergencyContact))
        {
            builder.AppendLine();
            builder.AppendLine(CoreStrings.Get("ContactCard_Emergency") + ": " + card.EmergencyContact.Trim());
        }

        if (!string.IsNullOrWhiteSpace(card.Note))
        {
            builder.AppendLine();
            builder.AppendLine(card.Note.Trim());
        }

        // Trailing line breaks are removed so callers control the spacing after the card, as
        // BuildMessage does.
        return builder.ToString().TrimEnd();
    }

    /// <summary>The subject line for an e-mail. Personal data; only handed to the provider, never persisted or logged (BUILD spec § 6.12).</summary>
    public static string BuildSubject(StaffContactCard card, ContactShareContext context)
    {
        ArgumentNullException.ThrowIfNull(card);
        ArgumentNullException.ThrowIfNull(context);
        // Every kind other than Substitute, including Own, gets the general subject.
        return context.Kind switch
        {
            ContactShareKind.Substitute => CoreStrings.Format("ContactCard_SubjectSubstitute",
                card.DisplayName.Trim()),
            _ => CoreStrings.Format("ContactCard_Subject", card.DisplayName.Trim())
        };
    }

    /// <summary>
    /// The full message for the transmission paths - introduction, blank line, card. Used where the channel
    /// has no separate subject (messaging provider, QR code, clipboard), so the recipient learns whose card
    /// this is and whom it is intended to reach.
    /// </summary>
    public static string BuildMessage(StaffContactCard card, ContactShareContext context)
    {
        ArgumentNullException.ThrowIfNull(card);
        ArgumentNullException.ThrowIfNull(context);

        var builder = new System.Text.StringBuilder();
        // The introduction and the card are separated by exactly one blank line; the card's own
        // end is already trimmed.
        builder.AppendLine(Intro(card, context));
        builder.AppendLine();
        builder.AppendLine(ToPlainText(card));
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// A substitution's window as a text within the introduction and the journal: the first and the last
    /// local day. The window comes from CONC-05.
    /// </summary>
    public static string DescribePeriod(DateTimeOffset fromUtc, DateTimeOffset untilUtc)
    {
        var culture = CultureInfo.CurrentCulture;

        // The boundary is exclusive (N-12 parity: < until): the end day the half-open window already
        // excludes must not be advertised as a valid day in a card sent to patients.
        var from = fromUtc.ToLocalTime().ToString("d", culture);
        // The window's end is exclusive. A window ending at 6 March 00:00 local time, minus one
        // second, becomes 5 March, so 3–5 March is shown. ToLocalTime uses the device's time zone.
        var until = untilUtc.ToLocalTime().AddSeconds(-1).ToString("d", culture);
        return from + " – " + until;
    }

    /// <summary>The journal row's title, without naming any recipient (BUILD spec § 6.12).</summary>
    public static string BuildJournalTitle()
    {
        return CoreStrings.Get("ContactCard_JournalTitle");
    }

    /// <summary>
    /// The journal row's text. The recipient is what <see cref="BuildJournalBody"/> is passed, never what
    /// the journal stores.
    /// </summary>
    /// <param name="recipient">The recipient as named at the time of sharing. Never persisted; may be empty.</param>
    public static string BuildJournalBody(StaffContactCard card, ContactShareContext context,
        ContactShareChannel channel, string? recipient, DateTimeOffset moment)
    {
        ArgumentNullException.ThrowIfNull(card);
        ArgumentNullException.ThrowIfNull(context);

        var builder = new System.Text.StringBuilder();
        // A blank or whitespace-only recipient is shown as the "unnamed" text, not as an empty
        // slot.
        builder.AppendLine(CoreStrings.Format("ContactCard_JournalBody",
            moment.ToLocalTime().ToString("g", CultureInfo.CurrentCulture),
            card.DisplayName.Trim(),
            string.IsNullOrWhiteSpace(recipient) ? CoreStrings.Get("ContactCard_RecipientUnnamed") : recipient.Trim(),
            ChannelName(channel)));

        // The substitution line is written only when both bounds are known. An open-ended
        // substitution adds nothing here.
        if (context.Kind == ContactShareKind.Substitute && context.ValidFromUtc is { } from
                                                        && context.ValidUntilUtc is { } until)
        {
            builder.AppendLine(CoreStrings.Format("ContactCard_JournalSubstitution",
                context.AbsentDisplayName ?? string.Empty,
                card.DisplayName.Trim(),
                DescribePeriod(from, until)));
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>The display title of a channel in the journal text.</summary>
    public static string ChannelName(ContactShareChannel channel)
    {
        return channel switch
        {
            ContactShareChannel.Email => CoreStrings.Get("ContactCard_ChannelEmail"),
            ContactShareChannel.Message => CoreStrings.Get("ContactCard_ChannelMessage"),
            ContactShareChannel.QrCode => CoreStrings.Get("ContactCard_ChannelQr"),
            ContactShareChannel.Copy => CoreStrings.Get("ContactCard_ChannelCopy"),
            _ => CoreStrings.Get("ContactCard_ChannelShare")
        };
    }

    /// <summary>The opening text accompanying the card, using no child's personal data (BUILD spec § 6.12).</summary>
    private static string Intro(StaffContactCard card, ContactShareContext context)
    {
        // A substitution with both bounds names the period; without them it uses the open wording.
        // A missing absent name becomes an empty string in either case.
        return context.Kind switch
        {
            ContactShareKind.Own => CoreStrings.Get("ContactCard_IntroOwn"),
            ContactShareKind.Substitute when context.ValidFromUtc is { } from && context.ValidUntilUtc is { } until
                => CoreStrings.Format("ContactCard_IntroSubstitute", context.AbsentDisplayName ?? string.Empty,
                    DescribePeriod(from, until), card.DisplayName.Trim()),
            ContactShareKind.Substitute => CoreStrings.Format("ContactCard_IntroSubstituteOpen",
                context.AbsentDisplayName ?? string.Empty, card.DisplayName.Trim()),
            _ => CoreStrings.Format("ContactCard_IntroColleague", card.DisplayName.Trim())
        };
    }

    /// <summary>Appends one labelled field, skipping empty values.</summary>
    private static void AppendField(System.Text.StringBuilder builder, string labelKey, string? value)
    {
        // Whitespace-only values count as empty, so no label is written with nothing after it.
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        builder.AppendLine(CoreStrings.Get(labelKey) + ": " + value.Trim());
    }
}
