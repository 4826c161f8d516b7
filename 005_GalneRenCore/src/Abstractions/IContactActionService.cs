namespace GalneRen.Core.Abstractions;
/// <summary>
/// Service for starting phone, message and e-Mail-Konsole applications.
/// </summary>
public interface IContactActionService
{
    /// <summary>Phone integration when the number can be normalised.</summary>
    bool CanCall
    {
        // Reflects whether the device can place calls at all; the number itself is normalised only
        // at call time.
        get;
    }
    /// <summary>Calls a normalised phone number, provided it is defined.</summary>
    Task CallAsync(string rawNumber);
    /// <summary>Message integration when the number can be normalised.</summary>
    bool CanSendMessage
    {
        get;
    }
    /// <summary>Start an SMS conversation, if the number exists and the device can send messages.</summary>
    Task SendMessageAsync(string rawNumber);
    /// <summary>Open a chat conversation when the number can be normalised for one.</summary>
    bool CanOpenWhatsApp
    {
        get;
    }
    /// <summary>Open the device's chat service, when the number is defined and one responds.</summary>
    Task OpenWhatsAppAsync(string rawNumber);
    /// <summary>e-Mail integration when an address exists.</summary>
    bool CanEmail
    {
        get;
    }
    /// <summary>Starts the default mail application, provided the adress exists.</summary>
    Task EmailAsync(string address);
    /// <summary>
    /// Compose-level mail — the platform's editor is opened with the address,
    /// subject and body already filled. <c>true</c> only when an editor took the
    /// hand-off; track completion (<see cref="EmailAsync" />) is the caller's
    /// fallback at <c>false</c>. Used by the follow-up e-Mail-Entwurf service, which
    /// must leave a draft for the user rather than mail anyone itself.
    /// </summary>
    Task<bool> ComposeEmailAsync(string address, string subject, string body);
    /// <summary>
    /// Compose-level message — the device's compose sheet is opened with the
    /// number and body already filled, so the counsellor reviews and sends the
    /// appointment reminder manually. <c>true</c> only when an editor took the
    /// hand-off. The signature convention still applies: the body carries no
    /// caregiver signature unless the caller names one.
    /// </summary>
    Task<bool> ComposeMessageAsync(string rawNumber, string body);

    /// <summary>Copies text to the device clipboard.</summary>
    Task CopyAsync(string text);
}
