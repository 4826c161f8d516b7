/*
 * Presents the heuristic chat client as a local AI backend that reports itself as ready.
 * EnsureReadyAsync returns the same client instance on every call without downloading anything or
 * reporting progress, and deleting does nothing.
 */
using Microsoft.Extensions.AI;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Ai;

/// <summary>Offline-Fallback: keine Modell-Datei, kein Download noetig.</summary>
public sealed class HeuristicAiModel : ILocalAiModel
{
    private readonly HeuristicChatClient _client = new();

    public string BackendName => AiStrings.Get("Ai_OfflineBackendName");
    public bool RequiresDownload => false;
    public long DownloadSizeBytes => 0;
    public bool CanDeleteLocal => false;
    public long LocalSizeBytes => 0;
    public AiModelState State => new(AiModelStatus.Ready, BackendName, 0, null);

    /// <summary>
    /// Handlers are discarded because State never changes, so there is nothing to raise.
    /// </summary>
    public event Action<AiModelState>? StateChanged
    {
        add { }
        remove { }
    }

    public Task<IChatClient> EnsureReadyAsync(IProgress<double>? progress = null, CancellationToken ct = default)
        => Task.FromResult<IChatClient>(_client);

    public Task DeleteLocalAsync(CancellationToken ct = default) => Task.CompletedTask;
}
