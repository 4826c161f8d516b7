namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// A view model shown in its own editor window; raising <see cref="RequestClose"/> closes that
/// window (the window hooks it when the view model becomes its DataContext).
/// </summary>
public interface IEditorDialog
{
    event Action? RequestClose;
}
