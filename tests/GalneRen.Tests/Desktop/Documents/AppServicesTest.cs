using GalneRen.App.Services;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Desktop.Services;
using Microsoft.Extensions.DependencyInjection;
using DesktopApp = GalneRen.Desktop.App;

namespace GalneRen.Tests.Desktop.Documents;

/// <summary>
/// The app's own services over a fresh data folder, built as the desktop builds them at start.
/// Subclasses belong to the app-services collection.
/// </summary>
public abstract class AppServicesTest : IAsyncLifetime
{
    private readonly string _appData = Directory.CreateTempSubdirectory("documents-").FullName;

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

    protected static async Task<Case> NewCaseAsync(string alias, params Person[] persons)
    {
        var kase = new Case { Alias = alias, FileNumber = "AZ-" + alias.Length, StartDate = new DateOnly(2024, 1, 1), ResponsibleAuthority = "Jugendamt Musterstadt" };
        await Store.Cases.UpsertAsync(kase);
        foreach (var person in persons)
        {
            person.CaseId = kase.Id;
            await Store.Persons.UpsertAsync(person);
        }
        return kase;
    }
}
