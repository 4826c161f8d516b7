namespace GalneRen.Ai.Onnx;

/// <summary>Integrity failure while downloading or verifying a model snapshot.</summary>
public sealed class ModelIntegrityException : Exception
{
    /// <summary>
    /// Carries only a message. Having a separate type lets callers tell integrity failures apart
    /// from storage failures.
    /// </summary>
    public ModelIntegrityException(string message) : base(message) { }
}

/// <summary>Local storage failure while preparing or activating a model snapshot.</summary>
public sealed class ModelStorageException : Exception
{
    public ModelStorageException(string message) : base(message) { }
}
