using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain.Export;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The add-signature pad (signer name + role + draw + clear + cancel + sign) used by
/// <see cref="DocumentSignatureCollector"/>; the captured result is a plain <see cref="Result"/>.
/// </summary>
public sealed partial class DocumentSignatureViewModel : ViewModelBase, ISignaturePadDialog, IEditorDialog
{
    private readonly IClock _clock;

    public DocumentSignatureViewModel(
        IClock clock,
        string documentTitle,
        string presetName,
        DocumentSignerRole presetRole)
    {
        _clock = clock;
        Summary = documentTitle;
        RoleOptions = RoleValues
            .Select(RoleLabel)
            .ToArray();
        // A null preset name becomes empty, which Sign rejects until a name is typed.
        _signerName = presetName ?? "";
        // IndexOf returns -1 for a role not in RoleValues, so such a preset falls back to the
        // first option.
        _roleIndex = Math.Max(0, Array.IndexOf(RoleValues, presetRole));
    }

    /// <summary>The roles the combobox offers, in the order of <see cref="RoleOptions"/>.</summary>
    public static readonly DocumentSignerRole[] RoleValues =
    {
        DocumentSignerRole.Practitioner,
        DocumentSignerRole.Guardian,
        DocumentSignerRole.Other,
    };

    /// <summary>
    /// The key uses the enum's numeric value, so renumbering DocumentSignerRole changes which text
    /// is shown.
    /// </summary>
    public static string RoleLabel(DocumentSignerRole role)
        => Localizer.T("DocSig_Role_" + (int)role);

    public event Action? RequestClose;

    public string DialogTitle => Localizer.T("DocSig_Title");
    public string SummaryLabel => Localizer.T("DocSig_Document");
    public string ConsentText => Localizer.T("DocSig_Consent");
    public string Summary { get; }
    public string[] RoleOptions { get; }

    public bool CanSign => true;

    [ObservableProperty] private string _signerName;
    [ObservableProperty] private int _roleIndex;
    [ObservableProperty] private bool _hasInk;
    [ObservableProperty] private string _error = "";

    /// <summary>The signature this pad captured; null until the signer signed.</summary>
    public CapturedSignature? Result { get; private set; }

    /// <summary>Renders the signer's ink to PNG; the view wires it to the pad's canvas.</summary>
    public Func<byte[]>? RenderImage { get; set; }

    /// <summary>Clears the drawing on the pad itself; the view wires it.</summary>
    public Action? ClearPad { get; set; }

    ICommand? ISignaturePadDialog.ClearCommand => ClearCommand;
    ICommand? ISignaturePadDialog.CancelCommand => CancelCommand;
    ICommand? ISignaturePadDialog.SignCommand => SignCommand;

    /// <summary>
    /// The clamp maps an out-of-range index, such as -1 with no selection, to the nearest valid
    /// role.
    /// </summary>
    public DocumentSignerRole SelectedRole
        => RoleValues[Math.Clamp(RoleIndex, 0, RoleValues.Length - 1)];

    [RelayCommand]
    private void Clear() => ClearPad?.Invoke();

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke();

    [RelayCommand]
    private void Sign()
    {
        // The name is checked before the ink, so a pad lacking both shows the name message.
        if (string.IsNullOrWhiteSpace(SignerName))
        {
            Error = Localizer.T("Signature_ErrName");
            return;
        }
        if (!HasInk || RenderImage is null)
        {
            Error = Localizer.T("Signature_ErrEmpty");
            return;
        }
        var png = RenderImage();
        // The renderer can still return no bytes, so this is checked apart from HasInk.
        if (png.Length == 0)
        {
            Error = Localizer.T("Signature_ErrEmpty");
            return;
        }
        // The signing time comes from the clock at the moment of signing. The consent text is
        // stored in the current language.
        Result = new CapturedSignature(SignerName.Trim(), SelectedRole, _clock.Now, png, ConsentText);
        RequestClose?.Invoke();
    }

    /// <summary>
    /// Toggling ink wipes a stale message, but only the empty-ink one.
    /// </summary>
    partial void OnHasInkChanged(bool value)
    {
        // This compares against the current localized text, so the name message is never cleared
        // here.
        if (value && Error == Localizer.T("Signature_ErrEmpty"))
        {
            Error = "";
        }
    }
}
