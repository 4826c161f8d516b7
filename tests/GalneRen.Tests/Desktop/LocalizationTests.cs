/*
 * Checks the string tables behind Localizer and the Tr markup extension. Keys must be registered
 * once. An unknown key comes back as itself, and an out-of-range language index reads English.
 * Extension languages read their own table and fall back to English, and an unknown code maps to
 * index 0. The binding test switches the process-wide language, so the class joins the
 * LanguageState collection, which disables parallel runs, and LanguageRestore puts the prior
 * language and cultures back when disposed.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using GalneRen.Desktop.Localization;

namespace GalneRen.Tests.Desktop;

/// <summary>The language switch changes process-wide state, so these run alone.</summary>
[CollectionDefinition(nameof(LanguageState), DisableParallelization = true)]
public sealed class LanguageState;

[Collection(nameof(LanguageState))]
public sealed class LocalizationTests
{
    [Fact]
    public void Every_key_is_registered_once_across_the_pieces()
    {
        // The tables are assembled from several pieces; DuplicateKeys lists any key defined in
        // more than one of them and must be empty.
        Assert.Empty(Strings.DuplicateKeys);
        Assert.Contains("DataRoom_Title", Strings.Keys);
    }

    [Fact]
    public void An_unknown_key_comes_back_unchanged()
    {
        // A key that no table holds is returned exactly as given rather than as an empty string.
        Assert.Equal("No_Such_Key", Strings.Get("No_Such_Key", 1));
    }

    [Fact]
    public void Extension_languages_read_their_own_table()
    {
        Assert.Equal("Kaydet", Strings.Get("Common_Save", Localizer.IndexOf("tr")));
        Assert.Equal("Сохранить", Strings.Get("Common_Save", Localizer.IndexOf("ru")));
    }

    [Fact]
    public void A_key_missing_in_an_extension_language_falls_back_to_English()
    {
        // Confirms first that index 5's extension table lacks the key, so the English text below
        // can only come from the fallback.
        Assert.DoesNotContain("DataRoom_Title", Strings.ExtendedTable(5).Keys);
        Assert.Equal("Data room", Strings.Get("DataRoom_Title", 5));
    }

    [Fact]
    public void An_index_outside_the_languages_falls_back_to_English()
    {
        // 7 lies above the languages and -1 below them; both read the English table instead of
        // throwing.
        Assert.Equal("Save", Strings.Get("Common_Save", 7));
        Assert.Equal("Save", Strings.Get("Common_Save", -1));
    }

    [Fact]
    public void An_unknown_language_code_shows_German()
    {
        Assert.Equal(0, Localizer.IndexOf("xx"));
    }

    [AvaloniaFact]
    public void Tr_bindings_follow_the_language_switch()
    {
        using var _ = new LanguageRestore();
        var positional = new TextBlock();
        var named = new TextBlock();
        // ProvideValue is called with a null service provider and its binding is bound directly,
        // covering both the constructor key and the Key property.
        positional.Bind(TextBlock.TextProperty, (IBinding)new TrExtension("Common_Save").ProvideValue(null!));
        named.Bind(TextBlock.TextProperty, (IBinding)new TrExtension { Key = "Common_Cancel" }.ProvideValue(null!));

        // Each SetLanguage must push new text into controls that are already bound, without
        // rebinding them.
        Localizer.Instance.SetLanguage("en");
        Assert.Equal("Save", positional.Text);
        Assert.Equal("Cancel", named.Text);

        Localizer.Instance.SetLanguage("fr");
        Assert.Equal("Enregistrer", positional.Text);
        Assert.Equal("Annuler", named.Text);
        // Switching the language also sets the current UI culture, and Localizer.T reads from the
        // same switched table.
        Assert.Equal("fr", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        Assert.Equal("Enregistrer", Localizer.T("Common_Save"));
    }
}

/// <summary>Puts back the language and cultures a test changed.</summary>
internal sealed class LanguageRestore : IDisposable
{
    /// <summary>
    /// The fields capture state at construction, so LanguageRestore must be created before the test
    /// changes the language.
    /// </summary>
    private readonly string _code = Localizer.Instance.LanguageCode;
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;
    private readonly CultureInfo? _default = CultureInfo.DefaultThreadCurrentCulture;
    private readonly CultureInfo? _defaultUi = CultureInfo.DefaultThreadCurrentUICulture;

    public void Dispose()
    {
        // The language is restored first, then all four captured culture values are set back,
        // undoing culture changes including those made by SetLanguage.
        Localizer.Instance.SetLanguage(_code);
        CultureInfo.CurrentCulture = _culture;
        CultureInfo.CurrentUICulture = _uiCulture;
        CultureInfo.DefaultThreadCurrentCulture = _default;
        CultureInfo.DefaultThreadCurrentUICulture = _defaultUi;
    }
}
