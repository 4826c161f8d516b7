using Avalonia.Controls;
using Avalonia.Controls.Templates;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Views;

/// <summary>
/// Modales Editorfenster für eine neue oder zu bearbeitende Person.
/// Datenkontext: <see cref="IEditorDialog"/>; VM-Anforderungen beantworten es via Close().
/// </summary>
public partial class PersonEditorWindow : Window
{
    public PersonEditorWindow()
    {
        InitializeComponent();
        // The phone rows are built in code.
        PhonesList.ItemTemplate = new FuncDataTemplate<PhoneEditRow>((_, _) => BuildPhoneRow());
        // Tab/Shift+Tab auch im geöffneten Dialog.
        TabNavigation.Enable(this);

        // Das VM wird (vom aufrufenden Code) erst nach der Erzeugung zugewiesen –
        // daher das Abonnieren des Close-Requests bei jedem DataContext-Wechsel.
        DataContextChanged += (_, _) =>
        {
            // A null or non-editor DataContext adds no handler, so the view model cannot close the
            // window.
            if (DataContext is IEditorDialog editor)
            {
                // Raising RequestClose from the view model calls this window's Close.
                editor.RequestClose += Close;
            }
        };
    }
}
