using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;
using Path = System.IO.Path;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Datenraum browser.
///
/// Two data sources, one screen:
/// - Online: <see cref="IDataRoomClient"/> reads sources and folder listings from the server.
/// - Offline: <see cref="DataRoomOfflineStore"/> holds encrypted copies taken earlier.
///
/// If the server is unreachable, the view switches to the offline source on its own instead of
/// showing an empty page - the documents were chosen deliberately to be there without a server.
///
/// Files are treated as hostile input. Nothing here copies content into the offline store without the
/// server's <c>allowOffline</c> flag, and cached copies stay encrypted at rest.
/// </summary>
public sealed partial class DataRoomViewModel : ViewModelBase
{
    private readonly Func<IDataRoomClient?> _client;
    private readonly DataRoomOfflineStore _offline;
    private readonly string _tempDirectory;
    private readonly Action<string> _openFile;
    private readonly Func<string, string, Task<bool>> _saveAs;
    private readonly Func<bool> _mayPresent;
    private readonly Func<DateTimeOffset> _now;

    // The accepted server, not the row that was clicked - so dialog file names never come from the server.
    private DataRoomSourceDto? _source;
    private string _path;
    private bool _syncingSources;
    private CancellationTokenSource _cancel;

    public DataRoomViewModel(
        Func<IDataRoomClient?> client,
        DataRoomOfflineStore offline,
        string tempDirectory,
        Action<string> openFile,
        Func<string, string, Task<bool>> saveAs,
        Func<bool> mayPresent,
        Func<DateTimeOffset> now)
    {
        _client = client;
        _offline = offline;
        _tempDirectory = tempDirectory;
        _openFile = openFile;
        _saveAs = saveAs;
        _mayPresent = mayPresent;
        _now = now;
        _path = string.Empty;
        _cancel = new CancellationTokenSource();
    }

    public ObservableCollection<DataRoomSourceRow> Sources { get; } = new();
    public ObservableCollection<DataRoomEntryRow> Entries { get; } = new();
    public ObservableCollection<DataRoomCrumb> Crumbs { get; } = new();
    public ObservableCollection<DataRoomOfflineRow> OfflineItems { get; } = new();

    [ObservableProperty] private DataRoomSourceRow? _selectedSource;
    [ObservableProperty] private bool _showOffline;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _notice;
    [ObservableProperty] private bool _isFolderEmpty;
    [ObservableProperty] private bool _hasNoSources;
    [ObservableProperty] private bool _isOfflineEmpty = true;

    /// <summary>Showing either the server browser or the offline list.</summary>
    public bool ShowBrowser => !ShowOffline;

    partial void OnSelectedSourceChanged(DataRoomSourceRow? value)
    {
        // Ignored while Sources is being rebuilt, otherwise restoring the selection would start a
        // second browse from inside a browse.
        if (value is null || _syncingSources)
        {
            return;
        }

        ShowOffline = false;
        _ = BrowseAsync(value.Source, string.Empty);
    }

    partial void OnShowOfflineChanged(bool value) => OnPropertyChanged(nameof(ShowBrowser));

    /// <summary>Initial load: sources first, falling back to the offline store if there is no server.</summary>
    public async Task LoadAsync()
    {
        Notice = null;
        var client = _client();
        if (client is null)
        {
            // Not logged in to a server - the offline copies are all there is.
            Notice = Localization.Localizer.T("DataRoom_NotConnected");
            await ShowOfflineListAsync();
            return;
        }

        IsBusy = true;
        try
        {
            await RefreshSourcesAsync(client);
            if (Sources.Count > 0)
            {
                // Selecting the first source starts browsing through OnSelectedSourceChanged;
                // nothing else loads the first folder.
                SelectedSource = Sources[0];
                return;
            }

            // Nothing shareable on the server, but offline copies may still be worth showing.
            if (OfflineItems.Count > 0)
            {
                ShowOffline = true;
            }
        }
        catch (SyncApiException ex)
        {
            Notice = Describe(ex);
            await ShowOfflineListAsync();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Cancels running requests and starts a fresh token for the next ones.</summary>
    public void Cancel()
    {
        // Cancel the old source before replacing it, so requests holding the old token stop while
        // new ones start on a live token.
        _cancel.Cancel();
        _cancel = new CancellationTokenSource();
    }

    /// <summary>Pulls the source list from the server. Returns the source with id <paramref name="keep"/>, or <c>null</c>.</summary>
    private async Task<DataRoomSourceDto?> RefreshSourcesAsync(IDataRoomClient client, Guid? keep = null)
    {
        var sources = await client.GetDataRoomSourcesAsync(_cancel.Token);
        // Offline copies of removed or switched-off sources are no longer offered from the cache.
        await _offline.PruneAsync(sources.ToArray(), CancellationToken.None);

        // Rebuilding Sources below raises SelectedSource changes; the flag stops
        // OnSelectedSourceChanged from starting a browse for each one.
        _syncingSources = true;
        try
        {
            Sources.Clear();
            foreach (var source in sources)
            {
                Sources.Add(new DataRoomSourceRow(source));
            }

            HasNoSources = Sources.Count == 0;
            // Selecting the kept source again only restores the highlight; the flag above keeps it
            // from triggering navigation.
            SelectedSource = keep is not null ? Sources.FirstOrDefault(s => s.Source.Id == keep) : null;
        }
        finally
        {
            _syncingSources = false;
        }

        // Pruning may have removed copies - reload the offline list.
        await ReloadOfflineAsync();

        // The DTO comes from the fresh list, not the row the caller held, so the AllowOffline flag
        // reflects the server's current answer.
        return keep is not null ? sources.FirstOrDefault(s => s.Id == keep) : null;
    }

    [RelayCommand]
    private Task Refresh() =>
        _source is null || ShowOffline ? LoadAsync() : BrowseAsync(_source, _path);

    [RelayCommand]
    private async Task ShowOfflineList()
    {
        // Clearing the selection lets choosing the same source again raise a change and browse it.
        SelectedSource = null;
        await ShowOfflineListAsync();
    }

    /// <summary>Breadcrumb click: jump to that path level.</summary>
    [RelayCommand]
    private Task NavigateCrumb(DataRoomCrumb? crumb) =>
        crumb is null || _source is null ? Task.CompletedTask : BrowseAsync(_source, crumb.Path);

    /// <summary>
    /// Row click: folders are entered, files are opened.
    /// File types that cannot be shown inside the app go out as a plain "save as copy" - there is no preview for unknown types.
    /// </summary>
    [RelayCommand]
    private async Task OpenEntry(DataRoomEntryRow? row)
    {
        if (row is null || _source is null)
        {
            return;
        }

        if (row.IsFolder)
        {
            await BrowseAsync(_source, row.Entry.Path);
            return;
        }

        var client = _client();
        if (client is null)
        {
            Notice = Localization.Localizer.T("DataRoom_NotConnected");
            return;
        }

        // The token is captured before any await, so a Cancel during the download cancels this
        // request and leaves the fresh token for the next one.
        var token = _cancel.Token;
        IsBusy = true;
        Notice = null;
        // A fresh GUID folder per open keeps two downloads of the same name apart and lets cleanup
        // delete the whole folder without touching other files.
        var folder = Path.Combine(_tempDirectory, Guid.NewGuid().ToString("N"));
        // SafeFileName keeps the server's name from turning into a path outside the private
        // folder.
        var target = Path.Combine(folder, DataRoomOfflineStore.SafeFileName(row.Name));
        try
        {
            Directory.CreateDirectory(folder);
            // The output stream must be closed before DeliverAsync, so the viewer or save dialog
            // gets a complete file that is no longer held open.
            await using (var output = File.Create(target))
            {
                await client.DownloadDataRoomFileAsync(_source.Id, row.Entry.Path, output, token);
            }

            await DeliverAsync(target, row.Name, token);
        }
        catch (OperationCanceledException)
        {
            // A cancelled open leaves a partial file behind; remove it and show nothing, since the
            // user has already moved on.
            TryDelete(folder);
        }
        catch (Exception ex) when (ex is SyncApiException or IOException or UnauthorizedAccessException)
        {
            TryDelete(folder);
            Notice = ex is SyncApiException sync ? Describe(sync) : Localization.Localizer.T("DataRoom_OpenFailed");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Hands a temporary plain file to the viewer.
    /// Previewable types open inside the app; anything else goes out as "save as copy".
    /// Unless the viewer takes the file, its directory is deleted here.
    /// </summary>
    private async Task DeliverAsync(string file, string name, CancellationToken token)
    {
        // The work (download/decrypt) may have run while the user navigated away.
        if (token.IsCancellationRequested || !_mayPresent())
        {
            TryDelete(Path.GetDirectoryName(file));
            return;
        }

        if (DataRoomFileTypes.CanPreview(name))
        {
            // The viewer owns the temporary directory from here on.
            _openFile(file);
            return;
        }

        try
        {
            var saved = await _saveAs(file, DataRoomOfflineStore.SafeFileName(name));
            Notice = saved ? Localization.Localizer.T("DataRoom_SavedNotOpened") : Localization.Localizer.T("DataRoom_TypeNotOpened");
        }
        finally
        {
            // Only the temporary copy is removed. Encrypted originals stay in the store.
            TryDelete(Path.GetDirectoryName(file));
        }
    }

    [RelayCommand]
    private async Task SaveOffline(DataRoomEntryRow? row)
    {
        if (row is null || !row.CanSaveOffline || _source is not { AllowOffline: true } source)
        {
            return; // the server no longer offers it - the button is already disabled
        }

        var client = _client();
        if (client is null)
        {
            Notice = Localization.Localizer.T("DataRoom_NotConnected");
            return;
        }

        IsBusy = true;
        Notice = null;
        // Private folder per file: the server's file name comes in at every step below
        // and must never become a path on its own.
        var folder = Path.Combine(_tempDirectory, Guid.NewGuid().ToString("N"));
        var reload = false;
        try
        {
            // Re-read the sources: the copy may only be stored while the offer is still on.
            var current = await RefreshSourcesAsync(client, source.Id);
            // The offer is checked again after the round trip because the button state may be
            // stale; without it a revoked source could still be cached.
            if (current is null || !current.AllowOffline)
            {
                reload = true;
                Notice = Localization.Localizer.T(current is null ? "DataRoom_NotFound" : "DataRoom_OfflineRevoked");
                return;
            }

            // Later saves and browses use the refreshed DTO, not the one from before the check.
            _source = current;
            Directory.CreateDirectory(folder);
            var buffer = Path.Combine(folder, "download.bin");
            // The server's file name is never used locally - the download goes into a fixed buffer file.
            await using (var output = File.Create(buffer))
            {
                await client.DownloadDataRoomFileAsync(current.Id, row.Entry.Path, output, _cancel.Token);
            }

            // The copy reaches the store only after the full download has finished, so a failed
            // transfer never leaves a half-written store entry.
            await using (var input = File.OpenRead(buffer))
            {
                await _offline.SaveAsync(current, row.Entry, input, _now(), _cancel.Token);
            }

            // Set only after SaveAsync returned; on any exception the row keeps its old state.
            row.IsSavedOffline = true;
            await ReloadOfflineAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (SyncApiException ex)
        {
            Notice = Describe(ex);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Notice = Localization.Localizer.T("DataRoom_SaveFailed");
        }
        finally
        {
            // The plain buffer is always removed, also on success; only the encrypted copy in the
            // store remains.
            TryDelete(folder);
            IsBusy = false;
        }

        // Browsing runs after the finally, so IsBusy and the buffer folder are already cleared
        // when BrowseAsync sets them again.
        if (reload)
        {
            // Browsing replaces the notice - keep the one explaining why the save stopped.
            var notice = Notice;
            // Show the current state of the share from the refreshed source list.
            var current = Sources.FirstOrDefault(s => s.Source.Id == source.Id);
            if (current is not null)
            {
                await BrowseAsync(current.Source, _path);
            }
            else
            {
                // The source vanished from the refreshed list, so there is nothing left to browse.
                ResetBrowser();
            }

            Notice = notice;
        }
    }

    [RelayCommand]
    private async Task RemoveOffline(DataRoomEntryRow? row)
    {
        if (row is null || _source is null)
        {
            return;
        }

        // An entry is matched by source id and path together; the same path in another source is a
        // different copy.
        var item = OfflineItems.Select(o => o.Item).FirstOrDefault(
            i => i.SourceId == _source.Id && i.Path == row.Entry.Path);
        if (item is not null)
        {
            await _offline.RemoveAsync(item, CancellationToken.None);
        }

        // Cleared even when no store item matched, so a row flagged from a stale list stops
        // offering removal.
        row.IsSavedOffline = false;
        await ReloadOfflineAsync();
    }

    /// <summary>Opens a copy taken earlier - works without a server connection.</summary>
    [RelayCommand]
    private async Task OpenOfflineItem(DataRoomOfflineRow? row)
    {
        if (row is null)
        {
            return;
        }

        // Captured before decrypting, so DeliverAsync can still drop the result if Cancel ran in
        // the meantime.
        var token = _cancel.Token;
        try
        {
            var file = await _offline.DecryptToTempAsync(row.Item, _tempDirectory, token);
            await DeliverAsync(file, row.Item.Name, token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException)
        {
            // A damaged store entry must not fail the whole view - report it and carry on.
            Notice = Localization.Localizer.T("DataRoom_OpenFailed");
        }
    }

    [RelayCommand]
    private async Task RemoveOfflineItem(DataRoomOfflineRow? row)
    {
        if (row is null)
        {
            return;
        }

        await _offline.RemoveAsync(row.Item, CancellationToken.None);
        await ReloadOfflineAsync();
        // The browser may still show this file as saved - keep the row in sync.
        foreach (var entry in Entries.Where(e =>
            _source?.Id == row.Item.SourceId && e.Entry.Path == row.Item.Path))
        {
            entry.IsSavedOffline = false;
        }
    }

    private async Task BrowseAsync(DataRoomSourceDto source, string path)
    {
        var client = _client();
        if (client is null)
        {
            Notice = Localization.Localizer.T("DataRoom_NotConnected");
            await ShowOfflineListAsync();
            return;
        }

        IsBusy = true;
        // Collected locally and written in finally, so a failure notice replaces any earlier one
        // and a success clears it.
        string? notice = null;
        try
        {
            // Re-read the source on every navigation: the share may have changed since the row was listed.
            var refreshed = await RefreshSourcesAsync(client, source.Id);
            if (refreshed is null)
            {
                // The source is gone or no longer shared.
                ResetBrowser();
                notice = Localization.Localizer.T("DataRoom_NotFound");
                // When no source is left at all, the offline list is the only thing worth showing.
                if (Sources.Count == 0)
                {
                    ShowOffline = true;
                }
                return;
            }
            source = refreshed;

            var listing = await client.GetDataRoomEntriesAsync(source.Id, path, _cancel.Token);
            // Ordinal comparison, so paths differing only in case count as different files.
            var saved = (await _offline.ListAsync(CancellationToken.None))
                .Where(i => i.SourceId == source.Id)
                .Select(i => i.Path)
                .ToHashSet(StringComparer.Ordinal);

            // State is committed only after both the listing and the store read succeeded; a
            // failed request keeps the previous folder on screen.
            _source = source;
            _path = path;
            Entries.Clear();
            foreach (var entry in listing)
            {
                Entries.Add(new DataRoomEntryRow(entry, source.AllowOffline, saved.Contains(entry.Path)));
            }

            IsFolderEmpty = Entries.Count == 0;

            Crumbs.Clear();
            Crumbs.Add(new DataRoomCrumb(source.Name, string.Empty));
            // Each crumb's path joins the segments up to that level, e.g. "a/b/c" gives crumbs
            // "a", "a/b" and "a/b/c" after the root.
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < segments.Length; i++)
            {
                Crumbs.Add(new DataRoomCrumb(segments[i], string.Join('/', segments[..(i + 1)])));
            }
        }
        catch (OperationCanceledException)
        {
            // Superseded by navigating elsewhere - the newer request owns the state now.
        }
        catch (SyncApiException ex)
        {
            notice = Describe(ex);
            // Only lost connectivity or a switched-off data room falls back to offline; other
            // errors keep the browser with a notice.
            if (ex.Kind == SyncErrorKind.Network || ex.Code == "dataroom_unavailable")
            {
                await ShowOfflineListAsync();
            }
        }
        finally
        {
            // The notice is set once, after the outcome is known.
            Notice = notice;
            IsBusy = false;
        }
    }

    private void ResetBrowser()
    {
        _source = null;
        _path = string.Empty;
        Entries.Clear();
        Crumbs.Clear();
        IsFolderEmpty = false;
    }

    private async Task ShowOfflineListAsync()
    {
        await ReloadOfflineAsync();
        ShowOffline = true;
    }

    private async Task ReloadOfflineAsync()
    {
        var items = await _offline.ListAsync(CancellationToken.None);
        OfflineItems.Clear();
        // Sorted by source, then name, ignoring case in the user's culture, so copies from one
        // share stay together.
        foreach (var item in items.OrderBy(i => i.SourceName, StringComparer.CurrentCultureIgnoreCase)
                                  .ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            OfflineItems.Add(new DataRoomOfflineRow(item));
        }

        IsOfflineEmpty = OfflineItems.Count == 0;
    }

    private static string Describe(SyncApiException ex) => ex switch
    {
        _ when ex.Code == "dataroom_unavailable" => Localization.Localizer.T("DataRoom_Unavailable"),
        { Kind: SyncErrorKind.Network } => Localization.Localizer.T("DataRoom_OfflineHint"),
        { Kind: SyncErrorKind.NotFound } => Localization.Localizer.T("DataRoom_NotFound"),
        _ => Localization.Localizer.T("DataRoom_Error")
    };

    /// <summary>
    /// Cleanup is best effort: a file still locked by another process must not turn a finished
    /// operation into an error.
    /// </summary>
    private static void TryDelete(string? folder)
    {
        try
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
