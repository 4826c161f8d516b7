namespace GalneRen.Desktop.Services;

using System.Text.Json;

/// <summary>
/// Persists small UI layout state (panel widths, collapsed flags) across
/// sessions in <c>layout.json</c>.
/// <para>
/// Best-effort by design: an unreadable or locked file degrades to "not
/// remembered" — it never raises into the UI layer.
/// </para>
/// </summary>
public static class DesktopLayoutState
{
    private const string FileName = "layout.json";

    private static readonly object Gate = new();
    private static Dictionary<string, double>? _widths;

    /// <summary>Gets/sets the file path (tests point Load/Store at a temp file).</summary>
    public static string? PathOverride { get; set; }

    private static string FilePath =>
        PathOverride ?? Path.Combine(DesktopHost.ResolveAppData(), FileName);

    /// <summary>
    /// Remembered width for <paramref name="key"/>, or null when none is stored or
    /// the stored value is not a finite positive number.
    /// </summary>
    public static double? GetWidth(string key)
    {
        lock (Gate)
        {
            return Load().TryGetValue(key, out var value)
                && double.IsFinite(value)
                && value > 0
                ? value : null;
        }
    }

    /// <summary>Remembers <paramref name="width"/> (rounded) for <paramref name="key"/>.</summary>
    public static void SetWidth(string key, double width)
    {
        if (double.IsFinite(width) && width > 0)
        {
            // Rounding keeps the file to whole numbers, for example 312.6 is stored as 313.
            Store(key, Math.Round(width));
        }
    }

    /// <summary>True when the flag is remembered as on.</summary>
    public static bool GetFlag(string key)
    {
        lock (Gate)
        {
            // Flags share the map with widths and are stored as 1 or 0, so any other stored number
            // reads as off.
            return Load().TryGetValue(key, out var value) && value == 1;
        }
    }

    /// <summary>Remembers a flag.</summary>
    public static void SetFlag(string key, bool value)
    {
        Store(key, value ? 1 : 0);
    }

    private static void Store(string key, double value)
    {
        lock (Gate)
        {
            var map = Load();
            // The cache is updated before the write, so even if saving fails the new value is
            // still returned for the rest of this session.
            map[key] = value;

            try
            {
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                var temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(map));
                // Writing to a sibling temp file and then moving it over the target means a failed
                // or interrupted write leaves the previous layout.json intact instead of a
                // truncated one.
                File.Move(temp, path, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Layout memory may freeze, operation never.
            }
        }
    }

    /// <summary>Drops the in-memory cache — tests must re-read the file on the next access.</summary>
    internal static void Reset()
    {
        lock (Gate)
        {
            _widths = null;
        }
    }

    /// <summary>
    /// Callers must hold Gate. The first call fixes the cache, and later file changes are not seen
    /// until Reset.
    /// </summary>
    private static Dictionary<string, double> Load()
    {
        if (_widths is not null)
        {
            return _widths;
        }

        try
        {
            var path = FilePath;
            _widths = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(path)) ?? []
                : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // A corrupt, unreadable or locked file counts as empty, so every setting falls back to
            // its default.
            _widths = [];
        }

        return _widths;
    }
}
