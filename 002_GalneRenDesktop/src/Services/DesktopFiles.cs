using System.Diagnostics;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Hands files, web links and mail drafts to the operating system's default application
/// (xdg-open on Linux, open on macOS, the shell on Windows).
/// </summary>
public static class DesktopFiles
{
    /// <summary>Opens a local file with the application registered for its type.</summary>
    public static void Open(string path) => Launch(path);

    /// <summary>Opens a web, telephone or mail link in the application registered for it.</summary>
    public static void OpenUrl(string url) => Launch(url);

    /// <summary>Opens a prepared mailto: draft in the default mail program.</summary>
    public static void OpenSupportMail(string mailtoUrl) => Launch(mailtoUrl);

    /// <summary>
    /// True for an absolute https, mailto or tel link. Anything else (plain http, file: or a
    /// program path) is refused, with <paramref name="reason"/> saying why.
    /// </summary>
    public static bool IsAllowedExternalUrl(string? url, out string? reason)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            reason = "not an absolute link";
            return false;
        }

        if (uri.Scheme is not ("https" or "mailto" or "tel"))
        {
            reason = $"scheme '{uri.Scheme}' is not opened";
            return false;
        }

        reason = null;
        return true;
    }

    private static void Launch(string target)
    {
        var start = OperatingSystem.IsWindows()
            ? new ProcessStartInfo(target) { UseShellExecute = true }
            : new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open") { ArgumentList = { target }, UseShellExecute = false };
        using var process = Process.Start(start);
    }
}
