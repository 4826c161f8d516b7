using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace GalneRen.Desktop.Views;

public partial class PersonEditorWindow : Window
{
}
