using Contracts = GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// Die Anzeige einer in <see cref="Contracts.ServerInfoResponse.Sso"/> aufgelösten Anmeldung
/// über einen Identitätsanbieter – der Name statt des Platzhalters „Mit SSO anmelden“.
/// </summary>
public sealed record SsoSignInOption(
    /// <summary>Der Name des Anbieters, wie der Server ihn liefert; über <see cref="From"/> gebildet
    /// höchstens <see cref="MaxDisplayNameLength"/> Zeichen lang, <c>null</c> ohne Namen.</summary>
    string? DisplayName,

    /// <summary>Ob der Familienplan die Anmeldung über den Anbieter erzwingt.</summary>
    bool Enforced = false)
{
    /// <summary>Die Höchstlänge des Anbieter-Namens.</summary>
    public const int MaxDisplayNameLength = 60;

    /// <summary>Liest die Anmeldung über den Anbieter aus der Server-Info; <c>null</c>, wenn der
    /// Server keine anbietet.</summary>
    public static SsoSignInOption? From(Contracts.ServerInfoResponse? info)
    {
        // A missing response and a response without an SSO block are both treated as no SSO
        // offered.
        var sso = info?.Sso;
        if (sso is null || !sso.Enabled)
        {
            return null;
        }

        // Whitespace-only names count as absent, so the generic label is used instead of a blank
        // provider name.
        var name = sso.DisplayName?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            // Enforcement is still passed on when the name is missing; only the label falls back
            // to the generic text.
            return new SsoSignInOption(null, sso.Enforced);
        }

        if (name.Length > MaxDisplayNameLength)
        {
            // A 75-character name keeps its first 60 characters; trailing spaces left at the cut
            // are then removed, so the result may be shorter than 60.
            name = name[..MaxDisplayNameLength].TrimEnd();
        }

        return new SsoSignInOption(name, sso.Enforced);
    }

    /// <summary>Die Beschriftung: mit Anbieter-Namen über <paramref name="namedFormat"/>,
    /// sonst <paramref name="genericLabel"/>.</summary>
    public string Label(string genericLabel, string namedFormat)
        => DisplayName is null ? genericLabel : string.Format(System.Globalization.CultureInfo.CurrentCulture, namedFormat, DisplayName);

    /// <summary>Hängt den SSO-Hinweis an die Anmelde-URL an.</summary>
    public static string AppendHint(string authorizeUrl)
        => authorizeUrl + (authorizeUrl.Contains('?') ? "&" : "?") + "ff_sso=1";
}
