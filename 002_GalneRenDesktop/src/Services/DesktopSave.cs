namespace GalneRen.Desktop.Services;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using GalneRen.Core.Localization;

public static class DesktopSave
{
    /// <summary>Test seam: when set, SaveAsync saves directly to this handler (content, suggestedName, extension) → saved path or null.</summary>
    public static Func<byte[], string, string, Task<string?>>? Override { get; set; }

    /// <summary>Shows the native save dialog and writes the bytes. Returns the saved path, or null if cancelled.</summary>
    public static async Task<string?> SaveAsync(byte[] content, string suggestedName, string extension)
    {
        // When a handler is set, neither the dialog nor the disk is touched.
        // SaveWithCompanionsAsync then sends every companion through this handler too.
        if (Override != null)
        {
            return await Override(content, suggestedName, extension);
        }

        // Only a classic desktop lifetime has a main window. Without one the result is null, the
        // same as a cancelled dialog.
        Window? window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (window == null)
        {
            return null;
        }

        IStorageProvider provider = window.StorageProvider;
        FilePickerSaveOptions options = new()
        {
            SuggestedFileName = suggestedName,
            DefaultExtension = extension,
            FileTypeChoices = new[] { new FilePickerFileType(extension.ToUpperInvariant()) { Patterns = new[] { "*." + extension } } },
        };
        IStorageFile? file = await provider.SaveFilePickerAsync(options);
        if (file == null)
        {
            return null;
        }

        await using var stream = await file.OpenWriteAsync();
        await stream.WriteAsync(content);
        // Some storage providers give no local path. The result is then only the file name, which
        // is not rooted, so companions fall back to their own dialogs.
        return file.TryGetLocalPath() ?? file.Name;
    }

    /// <summary>Shows the native save dialog and copies an already-exported file (e.g. from the document render pipeline). Returns true if saved.</summary>
    public static async Task<bool> SaveCopyAsync(TopLevel? owner, string sourceFile, string suggestedName)
    {
        // A null owner falls back to the main window. If neither exists, the result is false
        // without a dialog.
        owner ??= (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner == null)
        {
            return false;
        }

        IStorageProvider provider = owner.StorageProvider;
        FilePickerSaveOptions options = new() { SuggestedFileName = suggestedName };
        IStorageFile? file = await provider.SaveFilePickerAsync(options);
        if (file == null)
        {
            return false;
        }

        await using var target = await file.OpenWriteAsync();
        await using var source = File.OpenRead(sourceFile);
        await source.CopyToAsync(target);
        return true;
    }

    /// <summary>Saves the primary file (dialog as usual), then saves the companions next to it as <c>&lt;base&gt;.&lt;companionExtension&gt;</c> — no dialog where sibling access is possible; otherwise the user confirms each one. Returns the paths, or null if cancelled.</summary>
    public static async Task<IReadOnlyList<string>?> SaveWithCompanionsAsync(
        byte[] content,
        string suggestedName,
        string extension,
        IReadOnlyList<(byte[] Bytes, string Extension)> companions)
    {
        // A cancelled primary dialog cancels the whole save. A cancelled companion is only
        // skipped.
        string? primary = await SaveAsync(content, suggestedName, extension);
        if (primary == null)
        {
            return null;
        }

        var paths = new List<string> { primary };
        foreach ((byte[] bytes, string ext) in companions)
        {
            // A directory is derived only from a rooted path. A bare file name forces a dialog for
            // each companion.
            string? dir = Path.IsPathRooted(primary) ? Path.GetDirectoryName(primary) : null;
            // With a test handler set, companions always go through SaveAsync so the handler sees
            // them instead of the real disk.
            if (Override == null && !string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                // Only the last extension is replaced. For example, "/home/x/plan.pdf" with "ics"
                // becomes "/home/x/plan.ics", and an existing file of that name is overwritten.
                string sibling = Path.ChangeExtension(primary, "." + ext);
                await File.WriteAllBytesAsync(sibling, bytes);
                paths.Add(sibling);
            }
            else
            {
                string? more = await SaveAsync(bytes, Path.ChangeExtension(suggestedName, "." + ext), ext);
                if (more != null)
                {
                    paths.Add(more);
                }
            }
        }

        return paths;
    }

    public static string SafeName(string value)
    {
        // Any character other than a letter, digit, '-' or '_' becomes '-'. For example, "Anna's
        // Plan" becomes "anna-s-plan". Unicode letters are kept.
        string safe = new(value.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray());
        // One Replace pass turns "---" into "--", so the loop repeats until no double dash is
        // left.
        while (safe.Contains("--", StringComparison.Ordinal))
        {
            safe = safe.Replace("--", "-", StringComparison.Ordinal);
        }

        // A value with no letters or digits, including an empty one, gives "focusfamily".
        return safe.Trim('-') is { Length: > 0 } trimmed ? trimmed.ToLowerInvariant() : "focusfamily";
    }
}
