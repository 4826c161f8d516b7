namespace GalneRen.Infrastructure.Export.Rendering;

// Repeats DocumentImageFailure, built from DocumentImageFailure.cs.
#if false
public enum DocumentImageFailure
{
    Empty,
    Undecodable
}
#endif

public sealed record DocumentImageDiagnostic(
    string Context,
    DocumentImageFailure Failure,
    int ByteCount,
    string Detail);

public static class DocumentImageDiagnostics
{
    /// <summary>
    /// Static event: handlers receive failures from every caller and stay referenced until removed.
    /// </summary>
    public static event Action<DocumentImageDiagnostic>? Failed;

    internal static void Report(string context, DocumentImageFailure failure, int byteCount, string detail)
    {
        // With no subscribers, the failure is dropped silently.
        Failed?.Invoke(new DocumentImageDiagnostic(context, failure, byteCount, detail));
    }
}
