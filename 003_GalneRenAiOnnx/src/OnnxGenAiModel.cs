/*
 * Runs a chat model on the device. Each public member first re-reads the selected descriptor and,
 * if its Id has changed, publishes a fresh idle state. EnsureReadyAsync returns a cached client
 * when the Id matches. Otherwise it starts or joins a single preparation task per model Id. That
 * task disposes a client for another model, downloads any missing files with progress, loads the
 * client on a thread-pool thread, and reports Downloading, Preparing, Ready or Failed through
 * StateChanged. DeleteLocalAsync drops the client and removes every model directory under the
 * root.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Ai;
using Microsoft.Extensions.AI;

namespace GalneRen.Ai.Onnx;

/// <summary>On-device inference via ONNX Runtime GenAI (CPU), offline once the model is on disk.</summary>
public sealed class OnnxGenAiModel : ILocalAiModel
{
    private readonly ModelDownloadManager _downloads;
    private readonly IAiModelConfigurationProvider? _configuration;
    private readonly OnnxModelInfo? _fixedInfo;
    private readonly string _rootDirectory;
    /// <summary>
    /// Kept as a pair with _clientModelId: the cached client is reused only while _clientModelId
    /// equals the current descriptor's Id.
    /// </summary>
    private OnnxGenAiChatClient? _client;
    private string? _clientModelId;
    private AiModelState _state;
    /// <summary>
    /// Records which model Id _state describes, so RefreshStateForCurrentInfo can tell when the
    /// selection has changed.
    /// </summary>
    private string _stateModelId;
    /// <summary>
    /// The in-flight preparation and the Id it is for; both are read and written only under
    /// _prepareLock.
    /// </summary>
    private Task<IChatClient>? _prepareTask;
    private string? _prepareModelId;
    private readonly object _prepareLock = new();

    /// <param name="modelRootDirectory">Folder containing the downloaded model (platform-specific, owned by caller).</param>
    /// <param name="info">Pinned model metadata; defaults to the configured or built-in descriptor.</param>
    public OnnxGenAiModel(string modelRootDirectory, OnnxModelInfo? info = null)
        : this(modelRootDirectory, configuration: null, info)
    {
    }

    /// <param name="configuration">Runtime model selection source. A fixed <paramref name="info"/> wins (tests pin a model).</param>
    public OnnxGenAiModel(string modelRootDirectory, IAiModelConfigurationProvider? configuration, OnnxModelInfo? info = null)
    {
        _configuration = configuration;
        _fixedInfo = info;
        _rootDirectory = modelRootDirectory;
        _downloads = new ModelDownloadManager(modelRootDirectory, null, null);
        // Info is read once here, so the idle state and _stateModelId come from the same
        // descriptor even if Current changes between reads.
        var idle = Info;
        _stateModelId = idle.Id;
        _state = IdleState(idle);
    }

    /// <summary>
    /// Precedence: a pinned descriptor first, then the provider's Current, then the catalog
    /// default.
    /// </summary>
    private OnnxModelInfo Info => _fixedInfo ?? _configuration?.Current ?? OnnxModelCatalog.BuiltIn;

    private AiModelState IdleState(OnnxModelInfo info)
        => _downloads.IsComplete(info)
            ? new AiModelState(AiModelStatus.NotPrepared, info.DisplayName)
            : NotDownloadedState(info);

    private static AiModelState NotDownloadedState(OnnxModelInfo info)
        => new(AiModelStatus.NotPrepared, info.DisplayName,
            Message: AiStrings.Format("Ai_Onnx_NeedsDownload", (info.TotalBytes / 1e9).ToString("0.0")));

    /// <summary>Publishes whichever model the provider currently selects before it is prepared.</summary>
    private OnnxModelInfo RefreshStateForCurrentInfo()
    {
        var info = Info;
        // Only a change of Id resets the state, so a Downloading or Ready state for the same model
        // is left as it is.
        if (!string.Equals(info.Id, _stateModelId, StringComparison.Ordinal))
        {
            _stateModelId = info.Id;
            SetState(IdleState(info));
        }
        return info;
    }

    public string BackendName => Info.DisplayName;

    /// <summary>
    /// Like the other getters that call RefreshStateForCurrentInfo, reading this can raise
    /// StateChanged when the selection has changed.
    /// </summary>
    public bool RequiresDownload => !_downloads.IsComplete(RefreshStateForCurrentInfo());

    public long DownloadSizeBytes => RefreshStateForCurrentInfo().TotalBytes;

    public bool CanDeleteLocal
    {
        get
        {
            var directory = _downloads.ModelDirectory(RefreshStateForCurrentInfo());
            // True for any entry, including files from an incomplete download.
            return Directory.Exists(directory) && Directory.EnumerateFileSystemEntries(directory).Any();
        }
    }

    public long LocalSizeBytes
    {
        get
        {
            var directory = _downloads.ModelDirectory(RefreshStateForCurrentInfo());
            if (!Directory.Exists(directory)) return 0;
            return new DirectoryInfo(directory)
                .EnumerateFiles("*", SearchOption.AllDirectories)
                .Sum(static f => f.Length);
        }
    }

    public AiModelState State
    {
        get { RefreshStateForCurrentInfo(); return _state; }
    }

    public event Action<AiModelState>? StateChanged;

    private void SetState(AiModelState s)
    {
        _state = s;
        StateChanged?.Invoke(s);
    }

    public Task<IChatClient?> EnsureReadyAsync(IProgress<double>? progress = null, CancellationToken ct = default)
    {
        var info = RefreshStateForCurrentInfo();
        // This fast path skips the lock when the loaded client already matches the selected model.
        if (_client is not null && string.Equals(_clientModelId, info.Id, StringComparison.Ordinal))
            return Task.FromResult<IChatClient?>(_client);

        lock (_prepareLock)
        {
            // Dedup concurrent prepares for the same model so it is not downloaded/loaded twice.
            if (_prepareTask is not null && string.Equals(_prepareModelId, info.Id, StringComparison.Ordinal))
                return _prepareTask!;
            _prepareModelId = info.Id;
            // A prepare for a different Id replaces the tracked task; the earlier task keeps
            // running on its own.
            _prepareTask = PrepareCoreAsync(info, progress, ct)!;
            return _prepareTask!;
        }
    }

    private async Task<IChatClient?> PrepareCoreAsync(OnnxModelInfo info, IProgress<double>? progress, CancellationToken ct)
    {
        try
        {
            // This point is reached when the cached client is for another model, or when a
            // concurrent prepare finished after the fast-path check.
            if (_client is not null)
            {
                if (string.Equals(_clientModelId, info.Id, StringComparison.Ordinal))
                    return _client;
                var previous = _client;
                _client = null;
                _clientModelId = null;
                // The old client is disposed before the new model is downloaded and loaded.
                previous.Dispose();
            }

            if (!_downloads.IsComplete(info))
            {
                SetState(new AiModelState(AiModelStatus.Downloading, info.DisplayName));
                // Each report goes to the caller's progress and also republishes Downloading with
                // the fraction.
                var dlProgress = new Progress<double>(p =>
                {
                    progress?.Report(p);
                    SetState(new AiModelState(AiModelStatus.Downloading, info.DisplayName, Progress: p));
                });
                await _downloads.DownloadAsync(info, dlProgress, ct).ConfigureAwait(false);
            }

            // Progress 1 marks the download as finished while the model is still loading.
            SetState(new AiModelState(AiModelStatus.Preparing, info.DisplayName, Progress: 1));
            var directory = _downloads.ModelDirectory(info);
            // Building the client loads the model from disk, so it runs off the caller's thread;
            // the token only stops it from starting.
            var client = await Task.Run(() => new OnnxGenAiChatClient(directory), ct).ConfigureAwait(false);
            var replaced = _client;
            _client = client;
            _clientModelId = info.Id;
            // The client from a concurrent prepare is disposed unless it is the same instance that
            // was just stored.
            if (replaced is not null && !ReferenceEquals(replaced, client))
                replaced.Dispose();
            SetState(new AiModelState(AiModelStatus.Ready, info.DisplayName, Progress: 1));
            return _client;
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation, becomes a Failed state and a null result rather
            // than an exception.
            SetState(new AiModelState(AiModelStatus.Failed, info.DisplayName, Message: ex.Message));
            return null;
        }
        finally
        {
            lock (_prepareLock)
            {
                // The fields are cleared only when they still name this model, so a newer prepare
                // for a different Id stays tracked.
                if (string.Equals(_prepareModelId, info.Id, StringComparison.Ordinal))
                {
                    _prepareTask = null;
                    _prepareModelId = null;
                }
            }
        }
    }

    /// <summary>Frees the in-memory runner and removes downloaded model files; the next prepare re-downloads.</summary>
    public async Task DeleteLocalAsync(CancellationToken ct = default)
    {
        var info = RefreshStateForCurrentInfo();
        var previous = _client;
        _client = null;
        _clientModelId = null;
        previous?.Dispose();
        await Task.Run(DeleteModelDirectories, ct).ConfigureAwait(false);
        // The not-downloaded state is published after the directories are removed.
        SetState(NotDownloadedState(info));
    }

    private void DeleteModelDirectories()
    {
        // With no root folder there is nothing to remove.
        if (!Directory.Exists(_rootDirectory)) return;

        // Downloads are versioned below the model root. Deleting every child clears
        // the current and any stale model directories.
        foreach (var directory in Directory.GetDirectories(_rootDirectory))
            Directory.Delete(directory, recursive: true);
    }
}
