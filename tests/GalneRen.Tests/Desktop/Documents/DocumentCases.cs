/*
 * Creates a case in the store the desktop app registers and links each given person to it, giving
 * the document tests a case to write for.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using Microsoft.Extensions.DependencyInjection;
using DesktopApp = GalneRen.Desktop.App;

namespace GalneRen.Tests.Desktop.Documents;

/// <summary>Cases the documents are written for, stored with their persons in the app's store.</summary>
internal static class DocumentCases
{
    public static async Task<Case> NewCaseAsync(string alias, params Person[] persons)
    {
        var store = DesktopApp.Services!.GetRequiredService<IDataStore>();
        // The file number comes from the alias length, so "Familie Kranz" with 13 characters gives
        // "AZ-13".
        var kase = new Case { Alias = alias, FileNumber = "AZ-" + alias.Length, StartDate = new DateOnly(2024, 1, 1), ResponsibleAuthority = "Jugendamt Musterstadt" };
        await store.Cases.UpsertAsync(kase);
        foreach (var person in persons)
        {
            // Each person gets the new case's id before it is stored, which changes the caller's
            // Person objects.
            person.CaseId = kase.Id;
            await store.Persons.UpsertAsync(person);
        }
        return kase;
    }
}
