using Avalonia;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace GalneRen.Desktop.Localization;

/// <summary>
/// XAML markup extension: {loc:Tr Save_Label} resolves text from the LocalizationManager and
/// refreshes automatically on language change (shared LanguageService.Revision trigger).
/// </summary>
public class TrExtension : MarkupExtension
{
    public string Key { get; set; } = null!;

    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        const string revision = nameof(LanguageService.Revision);
        // The revision value is only a trigger: when it changes, the multibinding runs again and
        // rereads the indexer for Key.
        return new MultiBinding
        {
            Mode = BindingMode.OneWay,
            Bindings =
            [
                new Binding(revision) { Source = LocalizationManager.Instance.Language },
                new Binding("[" + Key + "]") { Source = LocalizationManager.Instance }
            ],
            Converter = TrConverter.Instance
        };
    }
}
