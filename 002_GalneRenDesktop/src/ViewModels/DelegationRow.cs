namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Presentation row for the therapy-guide delegation list.
/// </summary>
public sealed record DelegationRow(
    Guid Id,
    string DisplayName,
    string RangeText,
    string StateText,
    bool CanRevoke);
