/*
 * Drives a chat panel over an ILocalAiChat service. It mirrors the service's model state into
 * bindable status, progress and button properties. It prepares the model when the user asks, or
 * once automatically on activation, and streams assistant replies into the message list. Chat
 * state events and progress reports are posted to the Avalonia UI thread before they touch bound
 * properties. Send builds the model's history from the visible messages, so Reset also clears what
 * the model sees next.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Services.Ai;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// View-model for the local AI chat section. The conversation lives
/// here, per section instance.
/// </summary>
public sealed partial class AiChatViewModel : ViewModelBase, IDesktopSection
{
    private readonly ILocalAiChat _chat;

    public ObservableCollection<AiChatMessageVm> Messages { get; } = new();

    [ObservableProperty] private string _input = string.Empty;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusText = string.Empty;
    [ObservableProperty] private bool _showPrepare;
    [ObservableProperty] private bool _prepareBusy;
    [ObservableProperty] private double _prepareProgress;
    [ObservableProperty] private bool _showStatusBar;
    [ObservableProperty] private string _prepareButtonText = "KI-Modell aktivieren";

    private bool _autoPrepareTried;

    public AiChatViewModel(ILocalAiChat chat)
    {
        _chat = chat;
        // StateChanged may be raised off the UI thread, so RefreshStatus is posted to the
        // dispatcher instead of being called directly.
        _chat.StateChanged += _ => Dispatcher.UIThread.Post(RefreshStatus);
    }

    /// <summary>Raised after a message is appended so the view can scroll to the end.</summary>
    public event Action? ScrollToEndRequested;

    public async Task ActivateAsync()
    {
        RefreshStatus();
        EnsureWelcome();
        // Auto-prepare runs at most once per instance, and only for a model that needs no download
        // and is still NotPrepared. Models that need a download wait for the user to press the
        // prepare button.
        if (!_autoPrepareTried && !_chat.RequiresDownload && _chat.State.Status == AiModelStatus.NotPrepared)
        {
            _autoPrepareTried = true;
            await Prepare();
        }
    }

    private void EnsureWelcome()
    {
        if (Messages.Count == 0)
        {
            Messages.Add(new AiChatMessageVm { IsUser = false, Text = Localizer.T("Ai_Welcome") });
        }
    }

    [RelayCommand]
    private void Reset()
    {
        // Ignored while a reply is streaming, because Send keeps appending to its reply message
        // after the list has been rebuilt.
        if (IsBusy) return;
        Messages.Clear();
        Input = string.Empty;
        EnsureWelcome();
        ScrollToEndRequested?.Invoke();
    }

    private void RefreshStatus()
    {
        var s = _chat.State;
        StatusText = s.Status switch
        {
            AiModelStatus.Ready => s.BackendName,
            AiModelStatus.NotPrepared => $"{s.BackendName} – {Localizer.T("Ai_StatusNeedsPrepare")}",
            AiModelStatus.Downloading => string.Format(Localizer.T("Ai_StatusDownloading"), s.Progress.ToString("P0")),
            AiModelStatus.Preparing => Localizer.T("Ai_StatusPreparing"),
            AiModelStatus.Unavailable => s.Message ?? Localizer.T("Ai_StatusUnavailable"),
            AiModelStatus.Failed => Localizer.T("Ai_ErrorPrefix") + (s.Message ?? string.Empty),
            _ => s.Message ?? s.BackendName,
        };
        PrepareProgress = s.Progress;
        // The download size is shown in gigabytes with one decimal, so 4200000000 bytes gives
        // "4.2".
        PrepareButtonText = _chat.RequiresDownload
            ? string.Format(Localizer.T("Ai_DownloadModel"), (_chat.DownloadSizeBytes / 1e9).ToString("0.0"))
            : Localizer.T("Ai_Activate");
        // The prepare button appears for a model that needs a download and is not yet prepared. It
        // also appears after a failure, so the user can retry.
        ShowPrepare = (s.Status == AiModelStatus.NotPrepared && _chat.RequiresDownload) || s.Status == AiModelStatus.Failed;
        PrepareBusy = s.Status is AiModelStatus.Downloading or AiModelStatus.Preparing;
        // The status bar stays visible until the model is Ready, and also while a download or
        // preparation is running.
        ShowStatusBar = s.Status != AiModelStatus.Ready || PrepareBusy;
    }

    [RelayCommand]
    private async Task Prepare()
    {
        PrepareBusy = true;
        try
        {
            // Each reported fraction is posted to the UI thread and formatted as a whole
            // percentage, so 0.42 shows as about 42%.
            var progress = new Progress<double>(p => Dispatcher.UIThread.Post(() =>
            {
                PrepareProgress = p;
                StatusText = string.Format(Localizer.T("Ai_StatusDownloading"), p.ToString("P0"));
            }));
            // Failures are swallowed here. The finally block's RefreshStatus then reads the
            // service's resulting state to show the error.
            await _chat.PrepareAsync(progress);
        }
        catch
        {
            // RefreshStatus below surfaces the failure via state/banner.
        }
        finally
        {
            PrepareBusy = false;
            RefreshStatus();
        }
    }

    [RelayCommand]
    private async Task Send()
    {
        var question = (Input ?? string.Empty).Trim();
        // Input that is empty or only whitespace is dropped, and so is a second send while a reply
        // is still streaming.
        if (question.Length == 0 || IsBusy) return;

        Input = string.Empty;
        Messages.Add(new AiChatMessageVm { IsUser = true, Text = question });
        // An empty assistant message is added before streaming starts, so each piece appears in
        // place as it arrives.
        var reply = new AiChatMessageVm { IsUser = false, Text = string.Empty };
        Messages.Add(reply);
        ScrollToEndRequested?.Invoke();

        IsBusy = true;
        try
        {
            // History excludes the still-empty reply.
            var turns = Messages
                .Where(m => !ReferenceEquals(m, reply))
                .Select(m => new AiChatTurn(m.IsUser ? AiChatRole.User : AiChatRole.Assistant, m.Text))
                .ToList();

            // Each piece is copied and posted, so reply.Text only changes on the UI thread, in
            // arrival order.
            await foreach (var piece in _chat.StreamReplyAsync(turns))
            {
                var captured = piece;
                Dispatcher.UIThread.Post(() =>
                {
                    reply.Text += captured;
                    ScrollToEndRequested?.Invoke();
                });
            }
        }
        catch
        {
            // Any failure replaces whatever partial text the reply had with the localized error
            // message.
            reply.Text = Localizer.T("Ai_ReplyError");
        }
        finally
        {
            // Clearing IsBusy in finally re-enables Send and Reset even after an error.
            IsBusy = false;
            RefreshStatus();
        }
    }
}
