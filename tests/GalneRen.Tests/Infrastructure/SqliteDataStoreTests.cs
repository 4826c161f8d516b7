/*
 * Exercises SqliteDataStore against real database files in a TempStore folder. The first test
 * writes a case with its persons, a phone contact, an appointment and a work time entry, plus one
 * unrelated case. It then reopens the file and checks ordering, date lookups, search and a
 * cascading delete. The other tests scan the raw file bytes to show that classified person fields
 * are not stored as plain UTF-8 text, and raise the stored schema version to show that a newer
 * file is refused but left unchanged. The last test rotates the key and checks that a case row and
 * an attachment end up under the new key id.
 */
using System.Text;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;
using GalneRen.Core.Security;
using GalneRen.Infrastructure.Persistence;
using GalneRen.Infrastructure.Security;
using SQLite;

namespace GalneRen.Tests.Infrastructure;

public sealed class SqliteDataStoreTests
{
    /// <summary>
    /// The appointment and its work time use this day; the day after it serves as a date with no
    /// appointments.
    /// </summary>
    private static readonly DateOnly VisitDay = new(2024, 3, 4);

    [Fact]
    public async Task CaseWithPersonsAppointmentsAndTimeEntries_IsReloadedFoundAndDeletedWhole()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        // The dependent objects below read family.Id and mother.Id straight from the new objects,
        // before anything is saved.
        var family = new Case { Alias = "Familie Quellmann", FileNumber = "AZ-17", StartDate = new(2024, 3, 1) };
        var mother = new Person { CaseId = family.Id, DisplayName = "Ria Quellmann", SortOrder = 1 };
        var child = new Person { CaseId = family.Id, DisplayName = "Tom Quellmann", SortOrder = 2, IsChild = true };
        var phone = new PhoneContact { PersonId = mother.Id, RawNumber = "0171 5550123" };
        var visit = new Appointment
        {
            CaseId = family.Id, Kind = AppointmentKind.HomeVisit, Date = VisitDay,
            PlannedStart = new(9, 0), PlannedEnd = new(10, 0), Location = "Lindenweg 3",
        };
        var time = new WorkTimeEntry { CaseId = family.Id, AppointmentId = visit.Id, Date = VisitDay, Minutes = 60 };
        // A second case whose data must neither appear in searches for the first case nor be
        // removed by its cascade.
        var other = new Case { Alias = "Familie Berger", StartDate = new(2024, 1, 1) };
        var otherPerson = new Person { CaseId = other.Id, DisplayName = "Lea Berger" };
        await store.Cases.UpsertAsync(family);
        await store.Cases.UpsertAsync(other);
        // The child is saved before the mother, so the ordered read below shows that results
        // follow SortOrder rather than insert order.
        foreach (var person in new[] { child, mother, otherPerson }) await store.Persons.UpsertAsync(person);
        await store.PhoneContacts.UpsertAsync(phone);
        await store.Appointments.UpsertAsync(visit);
        await store.WorkTimeEntries.UpsertAsync(time);
        // All connections are closed, so every assertion below reads the file through a fresh
        // store.
        await files.CloseAsync();

        var reopened = await files.OpenAsync();
        // The mother has SortOrder 1 and the child 2, so this order is expected even though the
        // child was saved first.
        Assert.Equal(["Ria Quellmann", "Tom Quellmann"],
            (await reopened.GetPersonsForCaseAsync(family.Id)).Select(p => p.DisplayName));
        Assert.Equal("Lindenweg 3", Assert.Single(await reopened.GetAppointmentsForDateAsync(VisitDay)).Location);
        // No appointment falls on the following day, so the lookup matches on the exact date.
        Assert.Empty(await reopened.GetAppointmentsForDateAsync(VisitDay.AddDays(1)));
        Assert.Equal(60, Assert.Single(await reopened.GetWorkTimeForAppointmentAsync(visit.Id)).Minutes);

        // The query is lower case while the stored text is capitalised, so a hit requires matching
        // regardless of case.
        var hits = await reopened.SearchAsync("quellmann");
        Assert.Contains(hits, h => h.Kind == SearchKinds.Case && h.EntityId == family.Id);
        // A person hit carries the id of its case as well as its own id.
        Assert.Contains(hits, h => h.Kind == SearchKinds.Person && h.EntityId == child.Id && h.CaseId == family.Id);
        Assert.DoesNotContain(hits, h => h.EntityId == other.Id || h.EntityId == otherPerson.Id);
        // The appointment is found by its location, so search covers more fields than names and
        // aliases.
        Assert.Contains(await reopened.SearchAsync("Lindenweg"), h => h.Kind == SearchKinds.Appointment && h.EntityId == visit.Id);

        // The phone contact refers to a person, not to the case, so its removal shows the cascade
        // reaches rows two levels down.
        await reopened.DeleteCaseCascadeAsync(family.Id);
        Assert.Null(await reopened.Cases.GetAsync(family.Id));
        Assert.Empty(await reopened.GetPersonsForCaseAsync(family.Id));
        Assert.Empty(await reopened.PhoneContacts.AllAsync());
        Assert.Empty(await reopened.GetAppointmentsForCaseAsync(family.Id));
        Assert.Empty(await reopened.GetWorkTimeForCaseAsync(family.Id));
        // The other case's person is the only row left, so the cascade stayed inside the deleted
        // case.
        Assert.Equal("Lea Berger", Assert.Single(await reopened.Persons.AllAsync()).DisplayName);
    }

    [Fact]
    public async Task ClassifiedFields_AreUnreadableInTheDatabaseFile()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        // The name and the insurance value are classified fields; the checks below search the file
        // for a distinctive substring of each.
        var person = new Person { DisplayName = "Zoraida Wintergrün", HealthInsurance = "AOK-Nordost-4711" };
        await store.Persons.UpsertAsync(person);
        await files.CloseAsync();

        var raw = await File.ReadAllBytesAsync(files.DatabasePath);
        // IndexOf returns -1 when the UTF-8 bytes occur nowhere in the file.
        Assert.Equal(-1, raw.AsSpan().IndexOf(Encoding.UTF8.GetBytes("Wintergrün")));
        Assert.Equal(-1, raw.AsSpan().IndexOf(Encoding.UTF8.GetBytes("AOK-Nordost")));

        var reopened = await files.OpenAsync();
        // A store reopened with the same key decrypts the field back to its full value.
        Assert.Equal("AOK-Nordost-4711", (await reopened.Persons.GetAsync(person.Id))!.HealthInsurance);
    }

    [Fact]
    public async Task NewerSchemaInTheFile_IsRefusedAndLeftUntouched()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        await store.Cases.UpsertAsync(new Case { Alias = "Familie Adler" });
        // The meta row is written through the raw connection, bypassing the store, so the file
        // claims a schema one step newer.
        await store.Connection.InsertOrReplaceAsync(new StoreMetaRow
        {
            Key = SchemaCompatibilityGuard.SchemaVersionKey,
            Value = (SqliteDataStore.CurrentSchemaVersion + 1).ToString(),
        });
        await files.CloseAsync();

        // This store is built with new instead of OpenAsync, so TempStore does not track it and it
        // is closed explicitly at the end.
        var newer = new SqliteDataStore(files.DatabasePath, files.Encryption, files.Clock);
        // Initialisation throws, and later reads and writes throw as well, so the refusal holds
        // for every kind of call.
        await Assert.ThrowsAsync<IncompatibleDataException>(() => newer.InitializeAsync());
        await Assert.ThrowsAsync<IncompatibleDataException>(() => newer.Cases.AllAsync());
        await Assert.ThrowsAsync<IncompatibleDataException>(() => newer.Cases.UpsertAsync(new Case { Alias = "x" }));
        // The raw connection can still read the meta row, and its value shows the newer version
        // was not overwritten.
        var stored = await newer.Connection.FindAsync<StoreMetaRow>(SchemaCompatibilityGuard.SchemaVersionKey);
        Assert.Equal((SqliteDataStore.CurrentSchemaVersion + 1).ToString(), stored.Value);
        await newer.Connection.CloseAsync();
    }

    [Fact]
    public async Task KeyRotation_ReencryptsRowsAndFilesUnderTheNewKey()
    {
        await using var files = new TempStore();
        var store = await files.OpenAsync();
        var family = new Case { Alias = "Familie Rotmann" };
        await store.Cases.UpsertAsync(family);
        // The old key id is kept so the check after rotation can find it still in the ring.
        var oldKey = files.Keys.Ring.ActiveKeyId;
        var blobs = Directory.CreateDirectory(Path.Combine(files.Root, "documents")).FullName;
        var blob = Path.Combine(blobs, "note.pdf");
        // Writes an attachment under the current key, so the rotation has a file to rewrap.
        await (await files.Attachments.GetAsync()).WriteBytesAsync(blob, [1, 2, 3]);

        // The rotation gets the connection, encryption service, key store and attachment provider
        // that wrote the data, with the documents folder to scan.
        var rotation = new LocalKeyRotationService(store.Connection, files.Encryption, files.Keys, files.Attachments, [blobs], []);
        var result = await rotation.RotateAsync();

        Assert.NotEqual(oldKey, result.ActiveKeyId);
        // The saved ring lists the old key id followed by the new active one.
        Assert.Equal([oldKey, result.ActiveKeyId], files.Keys.Ring.KeyIds);
        // Reads the stored ciphertext column directly, without decryption, to see which key id it
        // carries.
        var payload = Assert.Single(await store.Connection.QueryScalarsAsync<string>("SELECT Payload FROM CaseRow"));
        Assert.Equal(result.ActiveKeyId, AesGcmEncryptionService.KeyIdOf(payload));
        Assert.Equal("Familie Rotmann", (await store.Cases.GetAsync(family.Id))!.Alias);
        var protector = await files.Attachments.GetAsync();
        // The attachment needs no rewrap, still reads back its three bytes, and nothing is left
        // pending once RotateAsync has returned.
        Assert.Equal(RewrapState.UpToDate, await protector.InspectAsync(blob));
        Assert.Equal([1, 2, 3], await protector.ReadBytesAsync(blob));
        Assert.Equal(0, await rotation.CountPendingRewrapAsync());
    }
}
