using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Security;
using GalneRen.Core.Services.Casework;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>The ink pad the view is embedded in: hands the flattened image out, takes a name back in.</summary>
public interface ISignaturePadDialog
{
    /// <summary>Flattens the ink into an image — computed on the view, drawn in a control the model never sees.</summary>
    Func<byte[]>? RenderImage { set; }
    /// <summary>Empties the pad.</summary>
    Action? ClearPad { set; }
    /// <summary>Whether the pad holds ink; the view keeps it in step with the pad.</summary>
    bool HasInk { get; set; }

    /// <summary>Asks the view to close the dialog.</summary>
    event Action? RequestClose;

    ICommand ClearCommand { get; }
    ICommand CancelCommand { get; }
    ICommand SignCommand { get; }
}

/// <summary>
/// The dialog in which a client signs for the time entries of a case or an appointment
/// by drawing on an ink pad.
/// </summary>
public sealed partial class SignatureViewModel : ViewModelBase, IEditorDialog, ISignaturePadDialog
{
    private readonly IDataStore _store;
    private readonly ClientSignatureService _service;
    private readonly DesktopBlobPaths _paths;
    private readonly AttachmentProtectorProvider _protection;
    private readonly Guid _caseId;
    private readonly Guid? _appointmentId;
    private readonly IReadOnlyList<Guid> _entryIds;
    private readonly IReadOnlyList<ParticipantRole> _roleChoices;

    [ObservableProperty] private string _summary = "";
    [ObservableProperty] private string _signerName = "";
    [ObservableProperty] private int _roleIndex;                // 0 = none given
    [ObservableProperty] private bool _hasInk;
    [ObservableProperty] private bool _canSign;
    [ObservableProperty] private string _error = "";
    [ObservableProperty] private bool _busy;

    public SignatureViewModel(
        IDataStore store, IClock clock, DesktopBlobPaths paths, AttachmentProtectorProvider protection,
        Guid caseId, Guid? appointmentId, IReadOnlyList<Guid> entryIds)
    {
        _store = store;
        _service = new ClientSignatureService(store, clock);
        _paths = paths;
        _protection = protection;
        _caseId = caseId;
        _appointmentId = appointmentId;
        _entryIds = entryIds;

        _roleChoices = PersonRoles.DisplayOrder(DomainLabels.Role);
        // Index 0 is the no-role entry, and the rest follow _roleChoices in the same order.
        RoleOptions = new[] { Localizer.T("Signature_NoRole") }.Concat(_roleChoices.Select(DomainLabels.Role)).ToArray();
    }

    public event Action? RequestClose;
    public string[] RoleOptions { get; }

    public string DialogTitle => Localizer.T("Signature_WindowTitle");
    public string SummaryLabel => Localizer.T("Signature_Summary");
    public string ConsentText => Localizer.T("Signature_Consent");

    /// <summary>The stored signature once Sign succeeded — the caller reloads with it.</summary>
    public ClientSignature? Result { get; private set; }

    public Func<byte[]>? RenderImage { get; set; }
    public Action? ClearPad { get; set; }

    ICommand ISignaturePadDialog.ClearCommand => ClearCommand;
    ICommand ISignaturePadDialog.CancelCommand => CancelCommand;
    ICommand ISignaturePadDialog.SignCommand => SignCommand;

    public async Task InitializeAsync()
    {
        try
        {
            Summary = await _service.BuildSummaryAsync(_caseId, _appointmentId, _entryIds);
            // For an appointment the count comes from the store, not from _entryIds. Zero entries
            // leave signing disabled.
            var entries = _appointmentId is { } a
                ? (await _store.GetWorkTimeForAppointmentAsync(a)).Count
                : _entryIds.Count;
            CanSign = entries > 0;
            if (!CanSign) Error = Localizer.T("Signature_ErrNoEntries");
        }
        catch (Exception ex) { Error = ErrorText.For(ex); CanSign = false; }
    }

    [RelayCommand]
    private void Clear() => ClearPad?.Invoke();

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private async Task SignAsync()
    {
        // Busy blocks a second Sign while the first is still writing or saving.
        if (!CanSign || Busy) return;
        if (string.IsNullOrWhiteSpace(SignerName)) { Error = Localizer.T("Signature_ErrName"); return; }
        if (!HasInk || RenderImage is null) { Error = Localizer.T("Signature_ErrEmpty"); return; }

        Busy = true;
        try
        {
            var png = RenderImage();
            // A fresh name on every attempt, so a retry after a failure never overwrites an
            // earlier image.
            var fileName = $"{Guid.NewGuid():N}.png";
            // Written through the attachment protector, like the other stored attachments.
            var protector = await _protection.GetAsync();
            await protector.WriteBytesAsync(_paths.SignaturePath(fileName), png);
            // RoleOptions carries the no-role label at index 0, so index n maps to _roleChoices[n
            // - 1]. Index 0, or anything out of range, gives no role.
            var role = RoleIndex > 0 && RoleIndex - 1 < _roleChoices.Count ? (ParticipantRole?)_roleChoices[RoleIndex - 1] : null;
            // Summary is the text the client saw. The service refuses with
            // SignatureSummaryChangedException when the current summary no longer matches it.
            Result = await _service.SignAsync(new ClientSignatureDraft(
                _caseId, _appointmentId, _entryIds, SignerName.Trim(), role, fileName, png, Summary));
            DesktopEvents.RaiseDataChanged();
            RequestClose?.Invoke();
        }
        // The text moved while this was open — the sheet is stale, so say so and re-read it.
        catch (SignatureSummaryChangedException)
        {
            // Reloading shows the client the current text, and the next attempt is checked against
            // that text.
            try
            {
                Summary = await _service.BuildSummaryAsync(_caseId, _appointmentId, _entryIds);
                Error = Localizer.T("Signature_ErrSummaryChanged");
            }
            catch (Exception ex) { Error = ErrorText.For(ex); }
        }
        catch (Exception ex) { Error = ErrorText.For(ex); }
        finally { Busy = false; }
    }

    partial void OnHasInkChanged(bool value)
    {
        // Only the empty-pad message is cleared once ink appears. Other errors stay as they are.
        if (value && Error == Localizer.T("Signature_ErrEmpty")) Error = "";
    }
}
