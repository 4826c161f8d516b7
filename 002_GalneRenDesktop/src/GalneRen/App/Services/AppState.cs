/*
 * Holds the workspace settings loaded from the data store and raises change events that other
 * services subscribe to. Callers await EnsureInitializedAsync before reading Settings; until
 * loading succeeds, Settings holds the default instance.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.App.Services;

public sealed class AppState
{
    private readonly IDataStore _store;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Task? _initTask;
    private readonly object _initLock = new();

    public AppState(IDataStore store)
    {
        _store = store;
        Settings = new WorkspaceSettings();
    }

    public WorkspaceSettings Settings { get; private set; }

    public event EventHandler? SettingsChanged;
    public event EventHandler? TasksChanged;
    public event EventHandler? AppointmentsChanged;
    public event EventHandler? CaseDataChanged;

    public bool PendingIncompatibleDataNotice { get; private set; }

    public void NotifyTasksChanged() => TasksChanged?.Invoke(this, EventArgs.Empty);

    public void NotifyAppointmentsChanged() => AppointmentsChanged?.Invoke(this, EventArgs.Empty);

    public void NotifyCaseDataChanged() => CaseDataChanged?.Invoke(this, EventArgs.Empty);

    public Task EnsureInitializedAsync()
    {
        lock (_initLock)
        {
            // A running or completed task is shared by every caller; only a faulted or canceled
            // one is replaced, so the next caller retries loading.
            if (_initTask == null || _initTask.IsFaulted || _initTask.IsCanceled)
                _initTask = InitializeAsync();
            return _initTask;
        }
    }

    private async Task InitializeAsync()
    {
        try
        {
            await _store.InitializeAsync().ConfigureAwait(false);
        }
        catch (IncompatibleDataException)
        {
            // The task completes successfully here, so it is never retried, and Settings keeps its
            // default instance until the notice is acknowledged and settings are reloaded or
            // saved.
            PendingIncompatibleDataNotice = true;
            return;
        }
        Settings = await _store.GetSettingsAsync().ConfigureAwait(false);
    }

    public void AcknowledgeIncompatibleDataNotice() => PendingIncompatibleDataNotice = false;

    public async Task SaveSettingsAsync(WorkspaceSettings settings)
    {
        // Persisting first means a failed save leaves Settings unchanged and raises no event.
        await _store.SaveSettingsAsync(settings).ConfigureAwait(false);
        Settings = settings;
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task ReloadSettingsAsync()
    {
        Settings = await _store.GetSettingsAsync().ConfigureAwait(false);
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }
}
