/*
 * Puts sensitive text on the clipboard and schedules its removal. CopyAsync sets a data object
 * from BuildDataObject, which adds Windows privacy formats, and then starts ClearLaterAsync
 * without awaiting it. ClearLaterAsync waits on the given clock, then on the UI thread clears the
 * clipboard only if it still holds the same text. Clipboard access, clock and thread dispatch are
 * all passed in as delegates, so the clearing logic can run without a real clipboard or real time.
 */
namespace GalneRen.Desktop.Services;

using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Threading;

public static class DesktopSensitiveClipboard
{
    public static readonly TimeSpan ClearAfter = TimeSpan.FromSeconds(60);

    // Windows privacy formats, set as zero-filled byte tokens: monitors and
    // clipboard history must not retain the text.
    internal static readonly string[] WindowsPrivacyFormats =
    [
        "ExcludeClipboardContentFromMonitorProcessing",
        "CanIncludeInClipboardHistory",
        "CanUploadToCloudClipboard",
    ];

    public static IDataObject BuildDataObject(string text, bool windows)
    {
        DataObject data = new();
        data.Set(DataFormats.Text, text);
        // Callers pass OperatingSystem.IsWindows(), so the extra formats are only added on
        // Windows.
        if (windows)
        {
            foreach (string format in WindowsPrivacyFormats)
            {
                data.Set(format, new byte[] { 0, 0, 0, 0 });
            }
        }

        return data;
    }

    /// <summary>Copies a short-lived secret (excluded from monitors and history on
    /// Windows) and clears the clipboard after <see cref="ClearAfter"/> if it still
    /// holds that text.</summary>
    public static async Task CopyAsync(IClipboard clipboard, string text)
    {
        await clipboard.SetDataObjectAsync(BuildDataObject(text, OperatingSystem.IsWindows()));
        // The task is discarded, so CopyAsync finishes once the data is set and clearing happens
        // in the background.
        _ = ClearLaterAsync(
            () => clipboard.TryGetTextAsync(),
            () => clipboard.ClearAsync(),
            text,
            ClearAfter,
            TimeProvider.System,
            static action => Dispatcher.UIThread.InvokeAsync(action));
    }

    internal static async Task<bool> ClearLaterAsync(
        Func<Task<string?>> getText,
        Func<Task> clear,
        string text,
        TimeSpan delay,
        TimeProvider clock,
        Func<Func<Task>, Task> onUiThread)
    {
        // The continuation may leave the UI thread here, which is why the clipboard is then read
        // and cleared through onUiThread.
        await Task.Delay(delay, clock).ConfigureAwait(false);
        bool cleared = false;
        await onUiThread(async () =>
        {
            try
            {
                // Ordinal match: if the user has copied anything else in the meantime, the
                // clipboard is left as it is.
                if (string.Equals(await getText(), text, StringComparison.Ordinal))
                {
                    await clear();
                    cleared = true;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException or NotSupportedException)
            {
                DesktopDiagnostics.Record(ex, "Clipboard.ClearSensitive");
            }
        }).ConfigureAwait(false);
        return cleared;
    }
}
