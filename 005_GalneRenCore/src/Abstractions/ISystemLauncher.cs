namespace GalneRen.Core.Abstractions;

/// <summary>
/// Handoff to platform apps: phone call, email, maps and the system calendar.
/// </summary>
public interface ISystemLauncher
{
    /// <summary>Opens the device's phone app for the given number.</summary>
    Task DialAsync(string phoneNumber);

    /// <summary>Opens the mail app with the given recipient address pre-filled.</summary>
    Task ComposeEmailAsync(string address);

    /// <summary>Hands the query to the platform maps app.</summary>
    Task OpenMapsAsync(string query);

    /// <summary>
    /// Hands an appointment over to the platform calendar app.
    /// </summary>
    Task<bool> AddToSystemCalendarAsync(string title, DateTimeOffset start, DateTimeOffset end, string location);
}
