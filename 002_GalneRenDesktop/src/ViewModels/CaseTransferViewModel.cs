using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Services.Sharing;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Choose a colleague and transfer a case to them.</summary>
public sealed partial class CaseTransferViewModel : ViewModelBase, IEditorDialog
{
    private readonly IReadOnlyList<ColleagueDto> _colleagues;
    private readonly Func<Guid, bool, Task<CaseTransferOutcome>> _transfer;

    public CaseTransferViewModel(string caseTitle, IReadOnlyList<ColleagueDto>? colleagues,
        Func<Guid, bool, Task<CaseTransferOutcome>> transfer, bool caseIsPrivate = false)
    {
        _colleagues = colleagues ?? Array.Empty<ColleagueDto>();
        _transfer = transfer;
        // A null list means the colleagues could not be loaded, so the dialog is offline; an empty
        // list means online with nobody to pick.
        IsOnline = colleagues is not null;
        CaseTitle = caseTitle;
        CaseIsPrivate = caseIsPrivate;
        ColleagueNames = _colleagues.Select(c => c.DisplayName).ToArray();
        HasColleagues = ColleagueNames.Length > 0;
        if (!IsOnline)
            Error = Localizer.T("Transfer_Offline");
        else if (!HasColleagues)
            Error = Localizer.T("Transfer_NoColleagues");
    }

    public string CaseTitle { get; }

    /// <summary>Whether the case is personal (only the transferring caseworker is on it) — then keeping access alongside is an option.</summary>
    public bool CaseIsPrivate { get; }

    public bool CanKeepAccess => CaseTransferRules.CanKeepAccess(CaseIsPrivate);

    public string[] ColleagueNames { get; }

    public bool IsOnline { get; }

    public bool HasColleagues { get; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(TransferCommand)), NotifyPropertyChangedFor(nameof(Hint))] private int _colleagueIndex = -1;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Hint))] private bool _keepAccess;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(TransferCommand))] private bool _isBusy;

    [ObservableProperty] private string _error = "";

    partial void OnKeepAccessChanged(bool value)
    {
        // defensive: never keep access on a non-private case, even if bound directly
        if (value && !CanKeepAccess)
            KeepAccess = false;
    }

    /// <summary>Confirmation gate (shown before the server call).</summary>
    public Func<string, Task<bool>>? Confirm { get; set; }

    /// <summary>
    /// Any index outside the list, including the initial -1, yields null, which keeps
    /// TransferCommand disabled.
    /// </summary>
    public ColleagueDto? SelectedColleague =>
        ColleagueIndex >= 0 && ColleagueIndex < _colleagues.Count ? _colleagues[ColleagueIndex] : null;

    /// <summary>The outcome text under the colleague picker — stating whether the case stays on or leaves this device.</summary>
    public string Hint
    {
        get
        {
            // For a private case the text is fixed and does not follow KeepAccess.
            if (CaseIsPrivate)
                return Localizer.T("Transfer_PrivateKeepAccess") + " " + Localizer.T("Transfer_HintRemove");
            return KeepAccess ? Localizer.T("Transfer_HintKeep") : Localizer.T("Transfer_HintRemove");
        }
    }

    /// <summary>Set when the transfer succeeded; whether the record also left this device is <see cref="RemovedFromDevice"/>.</summary>
    public bool Transferred { get; private set; }

    public bool RemovedFromDevice => Transferred && !KeepAccess;

    private bool CanTransfer() => IsOnline && !IsBusy && SelectedColleague is not null;

    [RelayCommand(CanExecute = nameof(CanTransfer))]
    private async Task TransferAsync()
    {
        var target = SelectedColleague;
        if (target is null) return;
        // Clears the previous failure message before a retry.
        Error = "";
        var prompt = string.Format(Localizer.T(KeepAccess ? "Transfer_ConfirmKeep" : "Transfer_ConfirmRemove"), CaseTitle, target.DisplayName);
        // Without a Confirm callback the transfer goes ahead unprompted; declining returns before
        // IsBusy is set and before any server call.
        if (Confirm is not null && !await Confirm(prompt)) return;

        IsBusy = true;
        try
        {
            // Keep-access is sent only when the rules allow it, even if KeepAccess was left true.
            var outcome = await _transfer(target.UserId, KeepAccess && CanKeepAccess);
            if (outcome == CaseTransferOutcome.Transferred)
            {
                // Set before RequestClose so whoever handles the close reads the final result.
                Transferred = true;
                RequestClose?.Invoke();
            }
            else
            {
                Error = Localizer.T(CaseTransfer.MessageKey(outcome));
            }
        }
        finally
        {
            // Runs even when the transfer throws, so the command becomes executable again.
            IsBusy = false;
        }
    }

    [RelayCommand] private void Cancel() => RequestClose?.Invoke();

    public event Action? RequestClose;
}
