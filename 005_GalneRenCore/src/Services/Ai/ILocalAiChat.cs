namespace GalneRen.Core.Services.Ai;

/// <summary>The local chat model: its state, its local copy and its streamed replies.</summary>
public interface ILocalAiChat
{
    /// <summary>
    /// Current state; StateChanged reports each change to it.
    /// </summary>
    AiModelState State { get; }

    /// <summary>
    /// Whether PrepareAsync has to fetch the model over the network first.
    /// </summary>
    bool RequiresDownload { get; }

    /// <summary>
    /// Size of that download in bytes, for display before the user starts it.
    /// </summary>
    long DownloadSizeBytes { get; }

    /// <summary>
    /// Whether a local copy exists that DeleteLocalAsync can remove.
    /// </summary>
    bool CanDeleteLocal { get; }

    long LocalSizeBytes { get; }

    event Action<AiModelState> StateChanged;

    /// <summary>
    /// Reports progress through the optional progress sink; cancellation goes through ct.
    /// </summary>
    Task PrepareAsync(IProgress<double>? progress = null, CancellationToken ct = default);

    Task DeleteLocalAsync(CancellationToken ct = default);

    /// <summary>
    /// Streams the reply in pieces for the given turns in order; the caller keeps the history.
    /// </summary>
    IAsyncEnumerable<string> StreamReplyAsync(IReadOnlyList<AiChatTurn> history, CancellationToken ct = default);
}
