using GalneRen.Ai.Onnx;

namespace GalneRen.Tests.Ai;

public sealed class LanguageDriftTests
{
    private const string German =
        "Die Familie ist seit dem Frühjahr in der Hilfe. Die Mutter hat mit dem Jugendamt einen Termin vereinbart, und der Sohn geht wieder zur Schule. ";

    private const string English =
        "The mother has been working with the school and the family is now able to manage their daily routine.";

    [Fact]
    public void Primary_IsTheLanguageWithMostStopwords_EvenWithEnglishTermsQuoted()
    {
        Assert.Equal("de", LanguageDrift.DetectPrimary(German + "Das Kind nennt es \"the best day\" und ist froh."));
        Assert.Null(LanguageDrift.DetectPrimary("Termin am Montag"));
    }

    [Fact]
    public void Cut_FallsAtTheStartOfTheSentenceThatDrifted()
    {
        var cut = LanguageDrift.FindCut(German + English, "de", 0);

        Assert.Equal(German.Length, cut);
    }

    [Fact]
    public void Cut_IsNoneWhileTheTextStaysInTheExpectedLanguage() =>
        Assert.Equal(-1, LanguageDrift.FindCut(German + "Der \"Case Manager\" ist informiert.", "de", 0));

    [Fact]
    public void Cut_NeverFallsBeforeTextAlreadyKept()
    {
        var keep = German.Length + 20;

        Assert.Equal(keep, LanguageDrift.FindCut(German + English, "de", keep));
    }
}
