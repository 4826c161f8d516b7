using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Shows the platform save panel for an artifact the app already produced. The native panel
/// is the consent surface: choosing a path is the user's explicit sanctioning of the file
/// leaving the app's control.
/// </summary>
public static class DesktopFileSaver
{
    /// <returns>Where the file landed, or null if the user cancelled the panel.</returns>
    public static async Task<string?> SaveAsync(byte[] bytes, string suggestedFileName)
    {
        if (Application.Current?.ApplicationLifetime
                is not IClassicDesktopStyleApplicationLifetime lifetime ||
            lifetime.MainWindow is not { } window)
        {
            // No top-level window to anchor the panel (headless / preview host): the caller
            // reports its own "couldn't save" state rather than claiming a save that did
            // not happen.
            return null;
        }

        // "report.docx" gives "docx". A name with no extension falls back to "pdf", giving the
        // filter "PDF" with pattern "*.pdf".
        var ext = Path.GetExtension(suggestedFileName).TrimStart('.');
        if (ext.Length == 0) ext = "pdf";

        IStorageFile? file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = suggestedFileName,
            DefaultExtension = ext,
            FileTypeChoices =
            [
                new FilePickerFileType(ext.ToUpperInvariant()) { Patterns = ["*." + ext] },
            ],
        });

        // A cancelled panel returns null, the same value as having no window, so callers cannot
        // tell the two apart.
        if (file is null) return null; // user cancelled — not an error

        // The stream is disposed before the path is returned, so the write has completed when the
        // caller reports the save.
        await using Stream stream = await file.OpenWriteAsync();
        await stream.WriteAsync(bytes);
        // A local path when the provider has one; the display name otherwise.
        return file.TryGetLocalPath() ?? file.Name;
    }
}
