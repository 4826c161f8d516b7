namespace GalneRen.Core.Abstractions;

/// <summary>
/// A backup file that cannot be read; the message is shown to the user as it is.
/// </summary>
public sealed class BackupException(BackupError error, string message) : Exception(message)
{
    public BackupError Error { get; } = error;
}
