using Avalonia.Threading;
using GalneRen.App.Services;
using GalneRen.Core.Abstractions;
using GalneRen.Desktop.Services;
using Microsoft.Extensions.DependencyInjection;
using DesktopApp = GalneRen.Desktop.App;

namespace GalneRen.Tests.Desktop;

/// <summary>
/// The app's own services over a fresh data folder, built and initialised as the desktop builds them
/// at start. Subclasses belong to the app-services collection (the settings, to the language state).
/// </summary>
public abstract class AppServicesTest : IAsyncLifetime
{
    private readonly string _appData = Directory.CreateTempSubdirectory("desktop-").FullName;

    protected AppServicesTest()
    {
        Environment.SetEnvironmentVariable(DesktopHost.AppDataEnvironmentVariable, _appData);
        DesktopApp.Services = DesktopHost.Build();
    }

    public Task InitializeAsync() => Get<AppState>().EnsureInitializedAsync();

    public Task DisposeAsync()
    {
        try { Directory.Delete(_appData, true); } catch (IOException) { }
        return Task.CompletedTask;
    }

    protected static T Get<T>() where T : notnull => DesktopApp.Services!.GetRequiredService<T>();

    protected static IDataStore Store => Get<IDataStore>();

    /// <summary>Runs the UI jobs until <paramref name="done"/> holds, three seconds at most.</summary>
    internal static async Task SettleAsync(Func<bool> done)
    {
        for (var i = 0; i < 300 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.True(done());
    }
}

/// <summary>The tests that set the app's service provider run one after another.</summary>
[CollectionDefinition(Name)]
public sealed class AppServicesCollection
{
    public const string Name = "Desktop app services";
}
