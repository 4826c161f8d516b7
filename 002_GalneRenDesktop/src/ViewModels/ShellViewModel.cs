/*
 * Drives the desktop main window. Picking a sidebar section turns its key into a view model from
 * the service provider, activates it and then refreshes the sidebar badges. The shell also turns
 * sync-service state into a coloured status line and app-lock state into overlay flags. It runs a
 * global search palette whose results are guarded against stale queries, and a running-appointment
 * pill refreshed by a 30-second timer. Events from the app lock, the sync service and
 * DesktopEvents.DataChanged are posted to the UI thread and re-activate the current content. Jump
 * methods set CurrentContent themselves and move the sidebar selection under _suppressResolve, so
 * the section is not resolved a second time.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class ShellViewModel : ViewModelBase
{
    /// <summary>
    /// Services are looked up through this provider at each use instead of being held, except the
    /// lock, banner and sync services taken in the constructor.
    /// </summary>
    private readonly IServiceProvider _sp;
    /// <summary>
    /// While true, OnSelectedSectionChanged does nothing. Jump methods that have already set and
    /// activated CurrentContent wrap their SelectedSection assignment in it, so only the sidebar
    /// highlight moves and the section is not activated twice.
    /// </summary>
    private bool _suppressResolve;
    /// <summary>
    /// Bumped by every search run. Each run keeps its own copy and drops its results if a later run
    /// changed this while it awaited.
    /// </summary>
    private int _searchToken;

    [ObservableProperty]
    private bool _needsLogin;

    private readonly DesktopSyncService _sync;

    public event Action? LoginRequested;

    [RelayCommand]
    private void Login() => LoginRequested?.Invoke();

    [ObservableProperty]
    private string _syncStatusText = "";

    [ObservableProperty]
    private IBrush _statusColor = Brushes.Gray;

    [ObservableProperty]
    private bool _isLocked;

    [ObservableProperty]
    private bool _isObscured;

    [ObservableProperty]
    private bool _isSetupRequired;

    public DesktopLockViewModel LockVm { get; }

    public UpdateBannerViewModel UpdateBanner { get; }

    /// <summary>
    /// Obscured alone shows the overlay with neither PIN entry nor setup, because ShowPinEntry also
    /// needs IsLocked and ShowLockSetup needs IsSetupRequired.
    /// </summary>
    public bool ShowLockOverlay => IsLocked || IsObscured || IsSetupRequired;

    public bool ShowPinEntry => IsLocked && !IsSetupRequired;

    public bool ShowLockSetup => IsSetupRequired;

    public bool ShowProtectedLabel => !IsLocked && !IsSetupRequired;

    public event Action? PinSetupRequested;

    [RelayCommand]
    private void SetupLockPin() => PinSetupRequested?.Invoke();

    /// <summary>
    /// The Show* properties are computed, so each backing flag's change hook must raise their
    /// notifications by hand. IsObscured only feeds ShowLockOverlay, so its hook notifies just that
    /// one.
    /// </summary>
    partial void OnIsLockedChanged(bool value)
    {
        OnLockOverlayInputChanged(value);
        OnPropertyChanged(nameof(ShowPinEntry));
        OnPropertyChanged(nameof(ShowProtectedLabel));
    }

    partial void OnIsObscuredChanged(bool value) => OnLockOverlayInputChanged(value);

    partial void OnIsSetupRequiredChanged(bool value)
    {
        OnLockOverlayInputChanged(value);
        OnPropertyChanged(nameof(ShowPinEntry));
        OnPropertyChanged(nameof(ShowLockSetup));
        OnPropertyChanged(nameof(ShowProtectedLabel));
    }

    /// <summary>
    /// Engaging any of the three inputs raises the privacy-cover event, while releasing one only
    /// refreshes ShowLockOverlay.
    /// </summary>
    private void OnLockOverlayInputChanged(bool engaged)
    {
        if (engaged)
        {
            DesktopEvents.RaisePrivacyCoverEngaged();
        }

        OnPropertyChanged(nameof(ShowLockOverlay));
    }

    [ObservableProperty]
    private bool _hasRunning;

    [ObservableProperty]
    private string _runningTitle = "";

    [ObservableProperty]
    private string _runningElapsed = "";

    /// <summary>
    /// Guid.Empty in these ids means no running appointment or no case, and OpenRunning and
    /// EndRunning test for it.
    /// </summary>
    private Guid _runningId;
    private Guid _runningCaseId;
    private DateTimeOffset? _runningStart;
    private Avalonia.Threading.DispatcherTimer? _runningTimer;

    /// <summary>Persisted UI flag (not sync-relevant data).</summary>
    public const string SidebarCollapsedKey = "sidebar.collapsed";

    /// <summary>
    /// The start value is read from DesktopLayoutState when the view model is built, and width,
    /// expanded flag and tooltip are notified together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SidebarWidth), nameof(SidebarExpanded), nameof(SidebarToggleTip))]
    private bool _sidebarCollapsed = DesktopLayoutState.GetFlag(SidebarCollapsedKey);

    /// <summary>
    /// Every toggle is written straight back, so the collapsed state survives a restart.
    /// </summary>
    partial void OnSidebarCollapsedChanged(bool value) => DesktopLayoutState.SetFlag(SidebarCollapsedKey, value);

    public bool SidebarExpanded => !SidebarCollapsed;

    /// <summary>
    /// Collapsed gives a 68-pixel rail and expanded gives 248 pixels.
    /// </summary>
    public GridLength SidebarWidth => new(SidebarCollapsed ? 68 : 248);

    public string SidebarToggleTip => Localizer.T(SidebarCollapsed ? "Nav_ExpandSidebar" : "Nav_CollapseSidebar");

    [RelayCommand]
    private void ToggleSidebar() => SidebarCollapsed = !SidebarCollapsed;

    [ObservableProperty]
    private NavItem? _selectedSection;

    [ObservableProperty]
    private ViewModelBase? _currentContent;

    // Global search palette.
    [ObservableProperty]
    private bool _searchOpen;

    public ObservableCollection<SearchResultRow> SearchResults { get; } = new();

    public bool HasSearchResults => SearchResults.Count > 0;

    /// <summary>
    /// The two-character threshold matches RunSearchAsync. A query of "a" shows neither results nor
    /// the no-results message.
    /// </summary>
    public bool ShowNoResults => SearchOpen && (SearchQuery?.Trim().Length ?? 0) >= 2 && SearchResults.Count == 0;

    private void NotifySearchState()
    {
        OnPropertyChanged(nameof(HasSearchResults));
        OnPropertyChanged(nameof(ShowNoResults));
    }

    [RelayCommand]
    private void OpenSearch()
    {
        // If the query was already empty, the generated setter raises no change and RunSearchAsync
        // does not run, so the results are cleared here explicitly.
        SearchQuery = "";
        SearchResults.Clear();
        SearchOpen = true;
        NotifySearchState();
    }

    [RelayCommand]
    private void CloseSearch() => SearchOpen = false;

    [ObservableProperty]
    private string _searchQuery = "";

    partial void OnSearchOpenChanged(bool value) => NotifySearchState();

    /// <summary>
    /// Every change starts a search without awaiting it, and the token in RunSearchAsync discards
    /// the ones that finish late.
    /// </summary>
    partial void OnSearchQueryChanged(string value) => _ = RunSearchAsync(value);

    private async Task RunSearchAsync(string? query)
    {
        // Typing "ab" then "abc" gives tokens 1 and 2. If the "ab" search returns after "abc"
        // started, 1 != 2 and its hits are thrown away.
        var token = ++_searchToken;
        var q = query?.Trim() ?? "";
        // Empty, null or one-character queries (after trimming) clear the list without touching
        // the store.
        if (q.Length < 2)
        {
            SearchResults.Clear();
            NotifySearchState();
            return;
        }

        var store = _sp.GetRequiredService<IDataStore>();
        var hits = await store.SearchAsync(q);
        if (token != _searchToken)
        {
            return; // a newer keystroke superseded this query
        }

        // Color map for the colored file glyphs (search-hit palette).
        var caseColors = (await store.GetCasesAsync(includeArchived: true))
            .ToDictionary(c => c.Id, c => c.ColorHex);
        // A second check is needed because loading the case colours is another await where a newer
        // query can overtake this one.
        if (token != _searchToken)
        {
            return; // a newer keystroke superseded this query
        }

        SearchResults.Clear();
        // At most the first 50 hits, in the order the store returned them, are shown.
        foreach (var hit in hits.Take(50))
        {
            // The colour stays null when the hit has no case or its case is not in the map.
            var color = hit.CaseId is { } caseIdForColor && caseColors.TryGetValue(caseIdForColor, out var hex) ? hex : null;
            SearchResults.Add(new SearchResultRow(hit.Kind,
                CoreStrings.Get(SearchKinds.ResourceKey(hit.Kind)),
                hit.Title,
                hit.Subtitle,
                hit.CaseId,
                hit.EntityId,
                color));
        }
        NotifySearchState();
    }

    [RelayCommand]
    private async Task OpenResult(SearchResultRow? row)
    {
        if (row is null)
        {
            return;
        }

        // The palette closes before any navigation starts.
        SearchOpen = false;
        // Any hit that carries a case opens that case, whatever its kind.
        if (row.CaseId is { } caseId)
        {
            await OpenCaseAsync(caseId);
            return;
        }

        // Tasks and appointments without a case open planning on segment 2 or 1. Content is set
        // and activated first, then the sidebar is moved under suppression.
        if (row.Kind is "task" or "appointment")
        {
            var planning = _sp.GetRequiredService<PlanningViewModel>();
            // Hop to the matching segment first.
            planning.SelectSegment(row.Kind == "task" ? 2 : 1);
            CurrentContent = planning;
            await planning.ActivateAsync();
            _suppressResolve = true;
            SelectedSection = Nav("planning");
            _suppressResolve = false;
            return;
        }

        // Other kinds land on Today.
        SelectedSection = Nav("today");
    }

    /// <summary>
    /// Sections[0] (Today) is the default and the fallback selection. The "ai" item is added or
    /// removed at runtime by RefreshAiEntitlementAsync.
    /// </summary>
    public ObservableCollection<NavItem> Sections { get; } = new()
    {
        new NavItem("today",        "Nav_Today"),
        new NavItem("cases",        "Nav_Cases"),
        new NavItem("planning",     "Nav_Planning"),
        new NavItem("timetracking", "Nav_Time"),
        new NavItem("templates",    "Nav_Templates"),
        new NavItem("practice",     "Nav_Practice"),
    };

    /// <summary>
    /// _sp has to be set before SelectedSection, because that assignment fires
    /// OnSelectedSectionChanged, which resolves Today through the provider.
    /// </summary>
    public ShellViewModel(IServiceProvider sp)
    {
        _sp = sp;
        SelectedSection = Sections[0];
        _ = RefreshBadgesAsync();
        _ = RefreshAiEntitlementAsync();

        LockVm = sp.GetRequiredService<DesktopLockViewModel>();
        UpdateBanner = sp.GetRequiredService<UpdateBannerViewModel>();
        var appLock = sp.GetRequiredService<DesktopAppLock>();
        // Lock changes may arrive off the UI thread, so the bound IsLocked is updated through a
        // post.
        appLock.LockStateChanged += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            IsLocked = appLock.IsLocked;
        });
        _sync = sp.GetRequiredService<DesktopSyncService>();
        _sync.StatusChanged += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(
            () =>
            {
                RefreshSyncStatus();
                // Sync, cold-start reload, recovery-code adoption: the overlay's
                // lists/balances would otherwise stay empty until the next nav.
                _ = ReactivateAsync();
                _ = RefreshAiEntitlementAsync();
            });
        RefreshSyncStatus();

        // Any domain mutation (editor save, manual sync, lock, app pull) must
        // repaint the overlay: without this its list/badges keep the stale
        // cache until you navigate away and back.
        DesktopEvents.DataChanged += () =>
        {
            RefreshSyncStatus();
            _ = ReactivateAsync();
        };
    }

    /// <summary>
    /// Checks run in a fixed order: revoked device, no server (local only), login needed, app-lock
    /// setup pending, then the last sync result. The first two force NeedsLogin false.
    /// </summary>
    public void RefreshSyncStatus()
    {
        if (_sync.IsDeviceRevoked)
        {
            NeedsLogin = false;
            SyncStatusText = Localizer.T("Sync_DeviceRemovedStatus");
            StatusColor = new SolidColorBrush(Avalonia.Media.Color.Parse("#D9534F"));
            return;
        }

        if (_sync.ServerLabel is null)
        {
            NeedsLogin = false;
            SyncStatusText = Localizer.T("Common_LocalEncrypted");
            StatusColor = new SolidColorBrush(Avalonia.Media.Color.Parse("#3BB6BC"));
            return;
        }

        NeedsLogin = _sync.NeedsLogin;
        if (NeedsLogin)
        {
            SyncStatusText = Localizer.T("Sync_LoginRequired");
            StatusColor = new SolidColorBrush(Avalonia.Media.Color.Parse("#E0A400"));
            return;
        }

        if (_sync.AppLockSetupRequired)
        {
            SyncStatusText = Localizer.T("AppLock_RequiredSyncPaused");
            StatusColor = new SolidColorBrush(Avalonia.Media.Color.Parse("#E0A400"));
            return;
        }

        // Complete maps to green, Partial to amber, and any other state to red.
        StatusColor = new SolidColorBrush(Avalonia.Media.Color.Parse(_sync.LastSyncState switch
        {
            DesktopSyncState.Complete => "#3BA55D",
            DesktopSyncState.Partial => "#E0A400",
            _ => "#D9534F",
        }));
        // The last sync time is shown in local time as HH:mm, or the never-synced text if there is
        // none.
        SyncStatusText = _sync.LastSyncedAt is { } at
            ? string.Format(Localizer.T("Sync_Last"), at.ToLocalTime().ToString("HH:mm"))
            : Localizer.T("Sync_Never");
        // Open conflicts add a count to the text and turn the colour amber, even after a complete
        // sync.
        if (_sync.OpenConflictCount > 0)
        {
            SyncStatusText += $" · {string.Format(Localizer.T("Conflict_Count"), _sync.OpenConflictCount)}";
            StatusColor = new SolidColorBrush(Avalonia.Media.Color.Parse("#E0A400"));
        }
    }

    // License-gated nav: the "ai" section (chat) only exists while the license
    // enables AI chat. Re-checked after each sync, so the section appears as
    // soon as the entitlement resolves rather than only at launch.
    public async Task RefreshAiEntitlementAsync()
    {
        bool entitled;
        try
        {
            await _sp.GetRequiredService<GalneRen.Client.Core.ILicenseService>().GetStatusAsync();
            entitled = _sp.GetRequiredService<GalneRen.Client.Core.IFeatureGate>()
                .IsEnabled(GalneRen.Licensing.Contracts.LicenseFeature.AiChat);
        }
        catch
        {
            // If the license or feature check fails, the sections are left exactly as they were.
            return;
        }

        void Apply()
        {
            // Apply only adds "ai" when missing and only removes it when present, so repeated
            // calls are harmless. If "ai" is selected when it is removed, selection moves to Today
            // first.
            var existing = Sections.FirstOrDefault(s => s.Key == "ai");
            if (entitled && existing is null)
            {
                Sections.Add(new NavItem("ai", "Nav_Ai"));
            }
            else if (!entitled && existing is not null)
            {
                if (SelectedSection?.Key == "ai")
                {
                    SelectedSection = Sections[0];
                }

                Sections.Remove(existing);
            }
        }

        // Sections is bound to the UI, so Apply runs inline on the UI thread and is posted from
        // anywhere else.
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) Apply();
        else Avalonia.Threading.Dispatcher.UIThread.Post(Apply);
    }

    public async Task RefreshBadgesAsync()
    {
        // Any failure is swallowed, and the badges keep their previous values.
        try
        {
            var store = _sp.GetRequiredService<IDataStore>();
            var clock = _sp.GetRequiredService<IClock>();
            // Planning shows the overdue count and time tracking shows the open-signature count,
            // looked up by key so a missing section is skipped.
            var overdue = await PlanningViewModel.OverdueCountAsync(store, clock);
            var planning = Sections.FirstOrDefault(s => s.Key == "planning");
            if (planning is not null)
            {
                planning.Badge = overdue;
            }

            var open = await OpenSignatureCounter.CountAsync(store, clock.Today);
            var time = Sections.FirstOrDefault(s => s.Key == "timetracking");
            if (time is not null)
            {
                time.Badge = open;
            }

            // Running-timer pill rides the same refresh (post-sync repaints too).
            _ = RefreshRunningAsync();

            // Dock badge = the same attention total.
            if (OperatingSystem.IsMacOS())
            {
                // The dock badge shows the sum of both counts; for example, 3 overdue plus 2 open
                // gives the text for 5.
                var label = AttentionBadge.BadgeText(overdue + open);
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // The platform is checked again inside the post before the macOS-only interop
                    // call.
                    if (OperatingSystem.IsMacOS()) MacInterop.SetDockBadge(label);
                });
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>Sidebar running-timer pill.</summary>
    public async Task RefreshRunningAsync()
    {
        try
        {
            var store = _sp.GetRequiredService<IDataStore>();
            var running = await store.GetRunningAppointmentAsync();
            string? alias = null;
            // An empty case id means the appointment has no case. The title then falls back to the
            // appointment's kind.
            if (running is not null && running.CaseId != Guid.Empty)
            {
                // If the case cannot be loaded, alias stays null and the title falls back to the
                // appointment's kind label.
                var c = await store.Cases.GetAsync(running.CaseId);
                alias = c?.Alias;
            }
            // All bound state and the timer are touched only here, on the UI thread.
            void Apply()
            {
                HasRunning = running is not null;
                _runningId = running?.Id ?? Guid.Empty;
                _runningCaseId = running?.CaseId ?? Guid.Empty;
                RunningTitle = running is null ? "" : (alias ?? DomainLabels.Kind(running.Kind));
                _runningStart = running?.ActualStart;
                TickRunning();
                // One timer is created on first use and then reused.
                _runningTimer ??= new Avalonia.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(30),
                };
                // Removing before adding keeps exactly one handler, however many times refresh
                // runs.
                _runningTimer.Tick -= OnRunningTimerTick;
                _runningTimer.Tick += OnRunningTimerTick;
                // The timer runs only while an appointment is running, so ticks stop once nothing
                // is running.
                if (running is null) _runningTimer.Stop();
                else _runningTimer.Start();
            }
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) Apply();
            else Avalonia.Threading.Dispatcher.UIThread.Post(Apply);
        }
        catch (Exception ex)
        {
            // Errors are recorded, not rethrown, because callers start this without awaiting it.
            DesktopDiagnostics.Record(ex, "Shell.Running");
        }
    }

    private void OnRunningTimerTick(object? s, EventArgs e) => TickRunning();

    private void TickRunning()
    {
        if (_runningStart is not { } start) { RunningElapsed = ""; return; }
        var d = _sp.GetRequiredService<IClock>().Now - start;
        // A start later than the clock's now is shown as 00:00 instead of a negative time.
        if (d < TimeSpan.Zero) d = TimeSpan.Zero;
        // 1 h 5 min 9 s shows as "1:05:09" and 4 min 7 s as "04:07". Between 30-second ticks the
        // seconds stay the same.
        RunningElapsed = d.TotalHours >= 1 ? $"{(int)d.TotalHours}:{d.Minutes:00}:{d.Seconds:00}" : $"{d.Minutes:00}:{d.Seconds:00}";
    }

    [RelayCommand]
    private async Task OpenRunning()
    {
        // An appointment without a case opens nothing.
        if (_runningCaseId != Guid.Empty) await OpenCaseAsync(_runningCaseId);
    }

    [RelayCommand]
    private async Task EndRunning()
    {
        if (_runningId == Guid.Empty) return;
        await _sp.GetRequiredService<PlanningViewModel>().EndAppointmentByIdAsync(_runningId);
        // Raising DataChanged lets this shell's own handler re-activate the content and badges,
        // and lets other listeners repaint; the pill is then refreshed directly.
        DesktopEvents.RaiseDataChanged();
        await RefreshRunningAsync();
    }

    partial void OnSelectedSectionChanged(NavItem? value)
    {
        // A null selection or a jump that already set the content leaves CurrentContent unchanged.
        if (_suppressResolve || value is null)
        {
            return;
        }

        var content = Resolve(value.Key);
        CurrentContent = content;
        // Only content that implements IDesktopSection is activated, and the badge refresh follows
        // the activation.
        if (content is IDesktopSection section)
        {
            _ = ActivateAndRefreshAsync(section);
        }
    }

    private async Task ActivateAndRefreshAsync(IDesktopSection section)
    {
        await section.ActivateAsync();
        await RefreshBadgesAsync();
    }

    /// <summary>
    /// Re-activates whatever is showing without resolving it again; sync status changes and data
    /// changes call it.
    /// </summary>
    public async Task ReactivateAsync()
    {
        if (CurrentContent is IDesktopSection section)
        {
            await section.ActivateAsync();
        }

        await RefreshBadgesAsync();
    }

    /// <summary>
    /// "tasks" and "calendar" also map to planning. Every other key, including "today", falls back
    /// to TodayViewModel.
    /// </summary>
    private ViewModelBase Resolve(string key) => key switch
    {
        "cases"        => _sp.GetRequiredService<CasesViewModel>(),
        "tasks" or "planning" or "calendar" => _sp.GetRequiredService<PlanningViewModel>(),
        "timetracking" => _sp.GetRequiredService<TimeTrackingViewModel>(),
        "templates"    => _sp.GetRequiredService<TemplateTextsViewModel>(),
        "ai"           => _sp.GetRequiredService<AiChatViewModel>(),
        "practice"     => _sp.GetRequiredService<PracticeDashboardViewModel>(),
        _              => _sp.GetRequiredService<TodayViewModel>(),
    };

    /// <summary>
    /// First throws if no section has that key, so it is only used for keys that are always in
    /// Sections.
    /// </summary>
    private NavItem Nav(string key) => Sections.First(s => s.Key == key);

    /// <summary>
    /// The case list is activated before SelectById, so the selection runs against freshly loaded
    /// cases.
    /// </summary>
    public async Task OpenCaseAsync(Guid caseId)
    {
        var cases = _sp.GetRequiredService<CasesViewModel>();
        CurrentContent = cases;
        await cases.ActivateAsync();
        cases.SelectById(caseId);
        _suppressResolve = true;
        SelectedSection = Nav("cases");
        _suppressResolve = false;
    }

    /// <summary>
    /// Jump to time tracking and show the activity reports of a case.
    /// </summary>
    public async Task OpenActivityReportsAsync(Guid caseId)
    {
        // Reports for the case are loaded before the sidebar moves to time tracking, and resolving
        // is again suppressed so the reports view is not replaced.
        var time = _sp.GetRequiredService<TimeTrackingViewModel>();
        CurrentContent = time;
        await time.ShowReportsForCaseAsync(caseId);
        _suppressResolve = true;
        SelectedSection = Nav("timetracking");
        _suppressResolve = false;
    }
}
