using GalneRen.Core.Services;
using Microsoft.Extensions.Logging;

namespace GalneRen.Infrastructure.Persistence;

/// <summary>
/// Schreibt Protokolleinträge ab einer Mindeststufe in eine Tagesdatei im Log-Ordner. Jede Zeile
/// läuft vorher durch <see cref="LogRedactor"/>, damit weder E-Mail-Adressen noch
/// Telefonnummern auf die Platte gelangen.
/// </summary>
public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly string _directory;
    private readonly LogLevel _minimumLevel;
    /// <summary>All loggers of this provider append through this lock, so lines never interleave.</summary>
    private readonly object _write = new();

    public FileLoggerProvider(string directory, LogLevel minimumLevel)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        _directory = directory;
        _minimumLevel = minimumLevel;
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose()
    {
    }

    /// <summary>One file per UTC day, e.g. <c>app-20240301.log</c>.</summary>
    private string CurrentFile() =>
        Path.Combine(_directory, $"app-{DateTime.UtcNow.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)}.log");

    private void Append(string line)
    {
        lock (_write)
        {
            try
            {
                Directory.CreateDirectory(_directory);
                File.AppendAllText(CurrentFile(), line + Environment.NewLine);
            }
            catch (IOException)
            {
                // A log line that cannot be written is dropped; logging never breaks the caller.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    private sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= provider._minimumLevel;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;
            var message = formatter(state, exception);
            // The exception contributes its type and message; the stack trace names no personal
            // data but is kept short to the first frame.
            var detail = exception is null
                ? string.Empty
                : $" | {exception.GetType().Name}: {exception.Message} {exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim()}";
            var line = $"{DateTimeOffset.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {logLevel} {category}: {message}{detail}";
            provider.Append(LogRedactor.Redact(line));
        }
    }
}
