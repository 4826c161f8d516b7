namespace GalneRen.Core.Abstractions;

/// <summary>
/// Signals that the on-disk family database was saved by a newer build of the app than this one.
/// </summary>
public sealed class IncompatibleDataException : Exception
{
    /// <summary>The data shape version recorded in the database being opened.</summary>
    public int FoundVersion { get; }

    /// <summary>The highest data shape version this build understands.</summary>
    public int SupportedVersion { get; }
}
