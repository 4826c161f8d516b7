using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Services;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Desktop-Kontaktaktionen über die plattformneutralen Launcher von Avalonia:
/// Wählen, SMS, WhatsApp, E-Mail und Zwischenablage.
/// </summary>
public sealed class ContactActionService : IContactActionService
{
    /// <summary>
    /// These flags are always true on the desktop; whether a handler really exists only shows when
    /// launching.
    /// </summary>
    public bool CanCall => true;
    public bool CanSendMessage => true;
    public bool CanOpenWhatsApp => true;
    public bool CanEmail => true;

    public Task CallAsync(string rawNumber)
        => LaunchAsync(ContactUri.BuildTel(rawNumber));

    public Task SendMessageAsync(string rawNumber)
        => LaunchAsync(ContactUri.BuildSms(rawNumber));

    public Task OpenWhatsAppAsync(string rawNumber)
        => LaunchAsync(ContactUri.BuildWhatsApp(rawNumber));

    public Task EmailAsync(string address)
        => LaunchAsync(ContactUri.BuildMailto(address));

    /// <summary>E-Mail-Entwurf im Standard-Mailclient (mailto, vollständig vorausgefüllt:
    /// Empfänger, Betreff, Text). Kein serverseitiger Versand – der Nutzer schickt selbst ab.</summary>
    public Task<bool> ComposeEmailAsync(string address, string subject, string body)
    {
        // Subject and body are percent-escaped so that characters like "&", "?", spaces or line
        // breaks cannot split the query; e.g. "A & B" becomes "A%20%26%20B". A null argument
        // becomes an empty string.
        var uri = ContactUri.BuildMailto(address ?? string.Empty)
            + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty)
            + "&body=" + Uri.EscapeDataString(body ?? string.Empty);
        return LaunchWithResultAsync(uri);
    }

    /// <summary>SMS-Entwurf in der Standard-Nachrichten-App (sms-URI mit vorausgefülltem Text);
    /// ohne Nummer landet der Entwurf in der Nachrichten-App zur manuellen Adressierung.</summary>
    public Task<bool> ComposeMessageAsync(string rawNumber, string body)
    {
        // Without a number the URI is only "sms:" plus the body, so the user picks the recipient
        // in the messaging app.
        var target = string.IsNullOrWhiteSpace(rawNumber) ? "sms:" : ContactUri.BuildSms(rawNumber);
        return LaunchWithResultAsync(target + "?body=" + Uri.EscapeDataString(body ?? string.Empty));
    }

    // Meldet zurück, ob das Öffnen gelang – etwa wenn kein Mail-/Messengerprogramm
    // registriert ist, liefert es false statt eines Fehlers.
    private static async Task<bool> LaunchWithResultAsync(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return false;
        }

        // Without a desktop lifetime or window nothing can be launched, and this is reported as
        // false.
        if (ActiveTopLevel() is not { } topLevel)
        {
            return false;
        }

        try
        {
            // A malformed URI makes the Uri constructor throw; that case also ends in false
            // through the catch below.
            return await topLevel.Launcher.LaunchUriAsync(new Uri(uri));
        }
        catch
        {
            // Der Aufrufer zeigt dann den Kopieren-Weg statt einer Fehlermeldung.
            return false;
        }
    }

    public async Task CopyAsync(string text)
    {
        // With no window or no clipboard the copy is silently skipped.
        if (ActiveTopLevel()?.Clipboard is not { } clipboard)
        {
            return;
        }

        try
        {
            await clipboard.SetTextAsync(text ?? string.Empty);
        }
        catch
        {
            // Zwischenablage blockiert (z. B. anderes laufendes Programm hält den Zugriff) –
            // stilles Best-Effort-Schlucken ist für Kontaktkopie zulässig.
        }
    }

    private static async Task LaunchAsync(string? uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return;
        }

        if (ActiveTopLevel() is not { } topLevel)
        {
            return;
        }

        try
        {
            // A malformed URI also throws here and is swallowed by the catch.
            await topLevel.Launcher.LaunchUriAsync(new Uri(uri));
        }
        catch
        {
            // stilles Best-Effort-Schlucken ist für Kontaktaktionen zulässig
        }
    }

    /// <summary>Aktives Fenster der Anwendung; Fallback <c>MainWindow</c>. Gibt <c>null</c> zurück,
    /// wenn kein klassisches Desktop-Fenster-Wirtssystem (Avalonia-Hauptfenster) vorliegt.</summary>
    private static TopLevel? ActiveTopLevel()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return null;
        }

        // The active window is preferred; otherwise MainWindow is used, which can itself be null.
        return lifetime.Windows.FirstOrDefault(static w => w.IsActive) ?? lifetime.MainWindow;
    }
}
