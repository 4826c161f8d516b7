using Microsoft.Extensions.AI;

namespace GalneRen.Core.Services.Ai;

/// <summary>Abstraktion ueber die lokalen KI-Backends.</summary>
public interface ILocalAiModel
{
    string BackendName { get; }
    bool RequiresDownload { get; }
    long DownloadSizeBytes { get; }
    bool CanDeleteLocal { get; }
    long LocalSizeBytes { get; }
    AiModelState State { get; }
    event Action<AiModelState>? StateChanged;
    /// <summary>
    /// Callers should use the returned client only after this task completes. Progress reports are
    /// fractions of the download.
    /// </summary>
    Task<IChatClient> EnsureReadyAsync(IProgress<double>? progress = null, CancellationToken ct = default);
    Task DeleteLocalAsync(CancellationToken ct = default);

    /// <summary>Max. Eingabe-Kontextfenster in Tokens;
    /// null = unbegrenzt (Heuristik) — der komplette Kontext wird dann unverkuerzt genutzt.</summary>
    int? ContextWindowTokens => null;

    /// <summary>True, wenn die Runtime streng alternierende Rollenfolgen verlangt und leere/ungewoehnliche
    /// Nachrichten ablehnt.</summary>
    bool RequiresAlternatingTurns => false;

    /// <summary>
    /// The default is a no-op. Backends override it only if they react to failed generations.
    /// </summary>
    void ReportGenerationFailure(Exception exception) { }
}
