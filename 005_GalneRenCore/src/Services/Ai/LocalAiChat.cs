using System.Runtime.CompilerServices;
using Microsoft.Extensions.AI;

namespace GalneRen.Core.Services.Ai;

/// <summary>
/// The chat section's view of the local model: its state and local copy are the model's own, and
/// each reply is streamed from the model's chat client.
/// </summary>
public sealed class LocalAiChat : ILocalAiChat
{
    private readonly ILocalAiModel _model;

    public LocalAiChat(ILocalAiModel model)
    {
        _model = model;
        // Every change of the model's state is passed on, so the chat section sees downloads and
        // failures as they happen.
        _model.StateChanged += s => StateChanged?.Invoke(s);
    }

    public AiModelState State => _model.State;
    public bool RequiresDownload => _model.RequiresDownload;
    public long DownloadSizeBytes => _model.DownloadSizeBytes;
    public bool CanDeleteLocal => _model.CanDeleteLocal;
    public long LocalSizeBytes => _model.LocalSizeBytes;

    public event Action<AiModelState>? StateChanged;

    /// <summary>
    /// A model that cannot be prepared does not throw here; its state turns Failed and says why.
    /// </summary>
    public Task PrepareAsync(IProgress<double>? progress = null, CancellationToken ct = default)
        => _model.EnsureReadyAsync(progress, ct);

    public Task DeleteLocalAsync(CancellationToken ct = default) => _model.DeleteLocalAsync(ct);

    public async IAsyncEnumerable<string> StreamReplyAsync(
        IReadOnlyList<AiChatTurn> history, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // Without a client there is no reply; the model's state message carries the reason.
        var client = await _model.EnsureReadyAsync(null, ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException(_model.State.Message ?? _model.State.Status.ToString());

        var messages = history
            .Select(t => new ChatMessage(t.Role == AiChatRole.User ? ChatRole.User : ChatRole.Assistant, t.Text))
            .ToList();

        await foreach (var update in client.GetStreamingResponseAsync(messages, cancellationToken: ct).ConfigureAwait(false))
        {
            // Updates that only carry signals (finish reason, cap hit) add no text.
            if (!string.IsNullOrEmpty(update.Text))
            {
                yield return update.Text;
            }
        }
    }
}
