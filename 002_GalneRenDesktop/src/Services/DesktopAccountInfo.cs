using GalneRen.Core.Support;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Gemerkte Server-Accountangaben der Desktop-App – für Hilfe & Support die Rückmeldeadresse.
/// Als emailfremde Anmeldenamen (z. B. "admin") zählen sie nicht; <see cref="Forget"/> beim
/// Abmelden löscht sie.
/// </summary>
public sealed class DesktopAccountInfo
{
    /// <summary>
    /// Holds only a trimmed address accepted by IsReplyEmail; Remember with an invalid value clears
    /// any earlier address instead of keeping it.
    /// </summary>
    private string? _email;

    /// <summary>Die gemerkte Rückmeldeadresse; <c>null</c> ohne gültige Adresse.</summary>
    public string? Email => _email;

    /// <summary>Merkt eine Anmeldeadresse für Support/Bug-Berichte (ungültige ⇒ forget).</summary>
    public void Remember(string? email) =>
        _email = SupportRequestComposer.IsReplyEmail(email) ? email!.Trim() : null;

    /// <summary>Löscht die gemerkte Adresse (Abmelden).</summary>
    public void Forget() => _email = null;
}
