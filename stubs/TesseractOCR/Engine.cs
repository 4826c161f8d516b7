// Stands in for the TesseractOCR package's Engine and Page (namespace TesseractOCR): an engine for
// a data folder and languages that recognizes the text of an image. The recognition is done by
// Debian's `tesseract` program (packages tesseract-ocr, tesseract-ocr-deu), one process per page.

using System.Diagnostics;
using System.Text;
using TesseractOCR.Enums;

namespace TesseractOCR;

/// <summary>
/// A recognizer for the languages given as "deu+eng". The traineddata come from the data folder
/// when it holds them all, else from the tesseract installation. A language that neither has
/// fails here, as a missing data file does.
/// </summary>
public sealed class Engine : IDisposable
{
    private const string Program = "tesseract";

    private readonly string? _dataPath;
    private readonly string _languages;
    private readonly EngineMode _mode;

    public Engine(string dataPath, string language, EngineMode engineMode)
    {
        var wanted = language.Split('+', StringSplitOptions.RemoveEmptyEntries);
        _dataPath = wanted.All(l => File.Exists(Path.Combine(dataPath, l + ".traineddata"))) ? dataPath : null;
        _languages = language;
        _mode = engineMode;

        // The first line of --list-langs is a heading; the rest name one language each.
        var installed = Run(["--list-langs"]).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Skip(1).ToHashSet();
        var missing = wanted.Where(l => !installed.Contains(l)).ToList();
        if (missing.Count > 0)
        {
            throw new InvalidOperationException("No traineddata for: " + string.Join(", ", missing));
        }
    }

    /// <summary>Recognizes the text of one image.</summary>
    public Page Process(Pix.Image image)
        => new(Run([image.FilePath, "stdout", "-l", _languages, "--oem", ((int)_mode).ToString()]));

    /// <summary>Nothing is held between pages: each one runs its own process.</summary>
    public void Dispose()
    {
    }

    private string Run(IEnumerable<string> arguments)
    {
        var start = new ProcessStartInfo(Program)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
        };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        if (_dataPath is not null)
        {
            start.ArgumentList.Add("--tessdata-dir");
            start.ArgumentList.Add(_dataPath);
        }

        using var process = System.Diagnostics.Process.Start(start)
            ?? throw new InvalidOperationException("tesseract could not be started.");
        // Both streams are read at once so neither can fill up and stall the process.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"tesseract failed ({process.ExitCode}): {error.Result.Trim()}");
        }

        return output;
    }
}

/// <summary>The result of recognizing one image.</summary>
public sealed class Page : IDisposable
{
    internal Page(string text) => Text = text;

    /// <summary>The recognized text, lines separated by newlines.</summary>
    public string Text { get; }

    /// <summary>The text is all a page holds.</summary>
    public void Dispose()
    {
    }
}
