using Avalonia.Headless.XUnit;
using Avalonia.Platform;

namespace GalneRen.Tests.Desktop;

public sealed class AppIconTests
{
    /// <summary>The windows load their icon by this URI, which names the program's assembly.</summary>
    [AvaloniaFact]
    public void The_window_icon_resolves_in_the_program_assembly()
    {
        using var icon = AssetLoader.Open(new Uri("avares://Focus Family/Assets/appicon.png"));
        Assert.True(icon.Length > 0);
    }
}
