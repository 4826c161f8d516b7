using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Hands files and links to the system (default viewer, browser, mail program) through
/// Avalonia's launcher. Without a desktop window nothing is opened.
/// </summary>
public static class DesktopFiles
{
    /// <summary>Opens a local file in its default program; a missing file is ignored.</summary>
    public static void Open(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || ActiveTopLevel() is not { } top)
            return;
        _ = Launch(() => top.Launcher.LaunchFileInfoAsync(new FileInfo(path)), "Files.Open");
    }

    /// <summary>Opens a link (https, mailto, tel) in the program registered for it.</summary>
    public static void OpenUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || ActiveTopLevel() is not { } top)
            return;
        _ = Launch(() => top.Launcher.LaunchUriAsync(uri), "Files.OpenUrl");
    }

    /// <summary>Opens a prepared support mail (a mailto link) in the mail program.</summary>
    public static void OpenSupportMail(string mailtoUrl)
    {
        if (mailtoUrl.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            OpenUrl(mailtoUrl);
    }

    /// <summary>Only absolute https links leave the app for a browser.</summary>
    public static bool IsAllowedExternalUrl(string? url, out string? reason)
    {
        reason = null;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            reason = "invalid";
        else if (uri.Scheme != Uri.UriSchemeHttps)
            reason = "scheme";
        return reason is null;
    }

    private static async Task Launch(Func<Task<bool>> launch, string source)
    {
        try { await launch(); }
        catch (Exception ex) { DesktopDiagnostics.Record(ex, source); }
    }

    private static TopLevel? ActiveTopLevel() =>
        Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime
            ? lifetime.Windows.FirstOrDefault(w => w.IsActive) ?? lifetime.MainWindow
            : null;
}
