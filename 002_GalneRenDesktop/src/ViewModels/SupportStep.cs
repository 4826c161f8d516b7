namespace GalneRen.Desktop.ViewModels;

/// <summary>The pages of the support dialogue, in the order they are walked through.</summary>
public enum SupportStep
{
    Overview,
    Form,
    Review,
    Result,
}
