/*
 * Bundles the six commands one document row offers; each is required and init-only, so all must be
 * set when the object is created.
 */
using System.Windows.Input;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Commands for one document row.</summary>
public sealed class CaseFileRowActions
{
    public required ICommand Evidence { get; init; }
    public required ICommand Rename { get; init; }
    public required ICommand Edit { get; init; }
    public required ICommand Open { get; init; }
    public required ICommand Reveal { get; init; }
    public required ICommand Delete { get; init; }
}
