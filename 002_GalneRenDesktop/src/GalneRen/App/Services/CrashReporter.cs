using GalneRen.Desktop.Services;

namespace GalneRen.App.Services;

/// <summary>The desktop app's crash reporter: forwards an exception and its source to the
/// desktop diagnostics log.</summary>
public static class CrashReporter
{
    public static void Record(System.Exception ex, string source)
    {
        // A null exception is dropped without a record; the source string is passed on unchecked.
        if (ex is null)
        {
            return;
        }

        DesktopDiagnostics.Record(ex, source);
    }
}
