/*
 * Code-behind for the case detail screen. It builds share-member rows in code, passes the case
 * view model to the evidence panel and document upload control whenever the DataContext changes,
 * and forwards back, calendar, task and tracking actions to navigation or the view model. It also
 * sends a team share request through the notification service and shows the result in
 * ShareMessageText, using a success or error colour.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using GalneRen.Core.Models;
using GalneRen.Core.Services.Notifications;
using GalneRen.Core.Services.Sync.Client;
using GalneRen.Desktop.ViewModels;
using GalneRen.Infrastructure.Repositories;
using GalneRen.Desktop.Localization;
using LegacyPrivacyShareState = GalneRen.Core.Models.PrivacyShareState;

namespace GalneRen.Desktop.Views;

public partial class CaseDetailView : UserControl
{
    /// <summary>
    /// Null when the parameterless constructor is used, in which case a share click only shows the
    /// team-unavailable message.
    /// </summary>
    private readonly ITeamNotificationService? _notificationService;
    private readonly TeamContextStore? _teamContext;
    /// <summary>
    /// Read once at construction, so it decides whether a preview view model is created.
    /// </summary>
    private readonly bool _isDesigner;

    // Row of the share area: person name, "responsible" badge and "via team" hint.
    private static readonly FuncDataTemplate<object> ShareMemberItemTemplate = new((_, _) =>
    {
        // Both factory parameters are ignored, so every row is built the same way. The label texts
        // are translated once per row and are not bound.
        var localization = LocalizationService.Instance;

        var nameText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        // Name, IsResponsible and IsSharedViaTeam are resolved by name against the row item, so
        // any item type that exposes them works.
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // A dynamic resource brush follows theme changes without rebuilding the row.
        nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimary"));

        var responsibleText = new TextBlock
        {
            Text = localization.Tr("Share_Responsible"),
            FontSize = 11
        };
        responsibleText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Brand"));

        var responsibleBadge = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 1, 7, 1),
            VerticalAlignment = VerticalAlignment.Center,
            Child = responsibleText
        };
        responsibleBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BrandSoft"));
        // The badge shows only when the item's IsResponsible binds to true.
        responsibleBadge.Bind(Visual.IsVisibleProperty, new Binding("IsResponsible"));

        var viaTeamText = new TextBlock
        {
            Text = localization.Tr("Share_ViaTeam"),
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        viaTeamText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextMuted"));
        viaTeamText.Bind(Visual.IsVisibleProperty, new Binding("IsSharedViaTeam"));

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 2, 0, 2),
            Children = { nameText, responsibleBadge, viaTeamText }
        };
    });

    /// <summary>
    /// Passing nulls leaves the view without a notification service or team context, so sharing
    /// reports the team as unavailable.
    /// </summary>
    public CaseDetailView()
        : this(null, null)
    {
    }

    public CaseDetailView(ITeamNotificationService? notificationService, TeamContextStore? teamContext)
    {
        InitializeComponent();
        _notificationService = notificationService;
        _teamContext = teamContext;
        _isDesigner = Avalonia.Controls.Design.IsDesignMode;

        var localization = LocalizationService.Instance;
        EvidencePanel.Title = localization.Tr("Detail.Evidence");
        DocumentUploadControl.UploadButtonText = localization.Tr("Detail.AddDocument");
        DocumentUploadControl.CreateTaskButtonText = localization.Tr("Detail.GenerateCaseTasks");
        DocumentUploadControl.SourceHintText = localization.Tr("Documents.SourceSystemHint");

        // In design mode, a view model is built from newly created repositories and services so
        // the previewer has data. Setting DataContext here runs OnDataContextChanged.
        if (_isDesigner)
        {
            DataContext = new CaseDetailViewModel(
                new TaskRepository(),
                new ContentGenerationTaskRepository(),
                new AppSettingsRepository(),
                new Desktop.Services.ContentGenerationService(),
                new Desktop.Services.ClipboardService(),
                new Desktop.Services.FileDialogService(),
                new NavigationService(),
                new FamilyMemberRepository(),
                new DocumentCaseRepository(),
                new AttachmentRepository(),
                new BookingRepository(),
                new Desktop.Services.DocumentCaseService());
        }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Only a CaseDetailViewModel is handled. Any other DataContext leaves the child controls'
        // view models as they were.
        switch (DataContext)
        {
            case CaseDetailViewModel docCaseVm:
                DocumentUploadControl.ViewModel = docCaseVm;
                // The view subscribes so a tracking request raised by the view model is turned
                // into page navigation in OnNavigateToTracking.
                docCaseVm.TrackingActions.NavigateToTrackingRequested += OnNavigateToTracking;
                EvidencePanel.ViewModel = docCaseVm;
                break;
        }
    }

    private void OnNavigateToTracking(int memberId)
    {
        // Forward via NavigationService
        var nav = new NavigationService();
        // Assumes the DataContext is still a CaseDetailViewModel, since the event is only
        // subscribed for that type.
        nav.NavigateToTracking((DataContext as CaseDetailViewModel)!, memberId);
    }

    private void OnTaskClicked(object? sender, TappedEventArgs e)
    {
        // The tapped element's own DataContext is the task row item. Taps on anything else are
        // ignored.
        if ((sender as Control)?.DataContext is not TaskViewModel task)
            return;

        if (DataContext is CaseDetailViewModel vm)
        {
            // The task is discarded without awaiting, so the tap handler returns at once.
            _ = vm.SelectTaskAsync(task);
        }
    }

    private void OnNavigateToCalendar(object? sender, RoutedEventArgs e)
    {
        if (DataContext is CaseDetailViewModel vm)
        {
            // The calendar is opened using the case's Id and Title.
            new NavigationService().NavigateToCaseCalendar(vm.DocumentCase.Id, vm.DocumentCase.Title);
        }
    }

    private void OnBackButtonClick(object? sender, RoutedEventArgs e)
    {
        NavigateToLastPage();
    }

    private void NavigateToLastPage()
    {
        // Navigate back to the appropriate page based on navigation context
        if (DataContext is CaseDetailViewModel vm)
        {
            new NavigationService().NavigateFromCaseDetail();
            // Flags are cleared only after navigating, and only when a case view model is present.
            vm.ClearLastPageFlags();
        }
    }

    // ── Share ──────────────────────────────────────────────────────────

    private void OnRequestShareClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not CaseDetailViewModel vm)
            return;

        // The `!= true` comparison covers both a null team context and HasTeam being false.
        if (_notificationService is null || _teamContext?.HasTeam != true)
        {
            SetShareError(LocalizationService.Instance.Tr("Share_TeamUnavailable"));
            return;
        }

        // CurrentTeam is assumed non-null once HasTeam is true.
        var teamId = _teamContext.CurrentTeam!.TeamId;

        // Not awaited. SendShareRequestAsync catches its own exceptions and reports them in the
        // message text.
        _ = SendShareRequestAsync(vm.DocumentCase, teamId);
    }

    private async Task SendShareRequestAsync(
        DocumentCase documentCase,
        string teamId)
    {
        try
        {
            // Title and Body carry ShareNotifications keys rather than translated text. The case
            // title and id travel both as request fields and inside the version-1 JSON payload,
            // which is stamped with the UTC time.
            var request = new TeamNotificationRequest
            {
                TeamId = teamId,
                Type = "share_request",
                Title = ShareNotifications.ShareRequestTitleKey,
                Body = ShareNotifications.ShareRequestBodyKey,
                Subject = documentCase.Title,
                HouseholdCaseId = documentCase.Id,
                PayloadJson = TeamNotificationPayload.ToJson(new TeamNotificationPayload
                {
                    Version = 1,
                    Type = "share_request",
                    CaseId = documentCase.Id,
                    CaseTitle = documentCase.Title,
                    OccurredAt = DateTime.UtcNow
                })
            };

            // Non-null here because OnRequestShareClick returns early when the service is missing.
            var response = await _notificationService!.SendAsync(request);

            if (response.Success)
            {
                // The case's share state is recorded through LocalizationService before the
                // message is shown, as RequestSent on success or Failed otherwise.
                LocalizationService.Instance.SetShareRequestStatus(
                    documentCase,
                    PrivacyShareState.RequestSent);

                SetShareSuccess(LocalizationService.Instance.Tr("Share_RequestSent"));
            }
            else
            {
                LocalizationService.Instance.SetShareRequestStatus(
                    documentCase,
                    PrivacyShareState.Failed);

                // The service's own error text is preferred, and the generic translated failure
                // message is used only when Error is null.
                SetShareError(response.Error
                    ?? LocalizationService.Instance.Tr("Share_RequestFailed"));
            }
        }
        catch (Exception ex)
        {
            // Fallback: mark as failed
            LocalizationService.Instance.SetShareRequestStatus(
                documentCase,
                PrivacyShareState.Failed);

            // An exception's raw message is shown untranslated, after the case is marked Failed.
            SetShareError(ex.Message);
        }
    }

    private void SetShareSuccess(string message)
    {
        // The success and error helpers differ only in brush, and both make the message visible.
        ShareMessageText.Text = message;
        ShareMessageText.Foreground = SuccessBrush();
        ShareMessageText.IsVisible = true;
    }

    private void SetShareError(string message)
    {
        ShareMessageText.Text = message;
        ShareMessageText.Foreground = ErrorBrush();
        ShareMessageText.IsVisible = true;
    }

    /// <summary>
    /// The SuccessBrush resource is used when the application exists and the resource is a
    /// SolidColorBrush. Otherwise a fixed fallback colour is created.
    /// </summary>
    private static SolidColorBrush SuccessBrush() =>
        Application.Current?.TryGetResource("SuccessBrush", out var res) == true && res is SolidColorBrush b
            ? b : new SolidColorBrush(Color.FromRgb(76, 175, 80));

    /// <summary>
    /// The same lookup is done with the DangerBrush resource and its own fixed fallback colour.
    /// </summary>
    private static SolidColorBrush ErrorBrush() =>
        Application.Current?.TryGetResource("DangerBrush", out var res) == true && res is SolidColorBrush b
            ? b : new SolidColorBrush(Color.FromRgb(200, 60, 60));
}
