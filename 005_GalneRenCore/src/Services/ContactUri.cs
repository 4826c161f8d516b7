/*
 * Cleans up free-form phone numbers into an international form and wraps them, or a trimmed e-mail
 * address, into tel:, sms:, mailto: and wa.me links; each phone builder goes through
 * NormalizePhone.
 */
namespace GalneRen.Core.Services;

/// <summary>
/// Sauberere Uri-Bildung für Kontaktübergaben (tel:, sms:, mailto:, wa.me) mit
/// sinnvollem Default-Ländercode (+49) bei Telefonnummern.
/// </summary>
public static class ContactUri
{
    public static string NormalizePhone(string raw, string defaultCountryCode = "+49")
    {
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        var sb = new System.Text.StringBuilder();
        bool leadingPlus = false;
        bool seenNonWs = false;
        foreach (var c in raw)
        {
            // Only the first non-whitespace character may be a plus; any later plus, like spaces,
            // dashes or brackets, is dropped because only digits are appended.
            if (!seenNonWs)
            {
                if (char.IsWhiteSpace(c)) continue;
                seenNonWs = true;
                if (c == '+') { leadingPlus = true; continue; }
            }
            if (char.IsDigit(c)) sb.Append(c);
        }
        var digits = sb.ToString();

        if (leadingPlus) return "+" + digits;
        if (digits.StartsWith("00", StringComparison.Ordinal)) return "+" + digits[2..];
        // Example: "0171 234" gives digits 0171234 and becomes +49171234, while "0049 171" takes
        // the previous branch and becomes +49171.
        if (digits.StartsWith('0')) return defaultCountryCode + digits[1..];
        return digits;
    }

    public static string BuildTel(string raw)
        => "tel:" + NormalizePhone(raw);

    public static string BuildSms(string raw)
        => "sms:" + NormalizePhone(raw);

    public static string BuildMailto(string address)
        => "mailto:" + (address ?? string.Empty).Trim();

    public static string BuildWhatsApp(string raw)
        => "https://wa.me/" + NormalizePhone(raw).TrimStart('+');
}
