using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Ergebnis von <see cref="PersonMigration.Migrate"/>. Die neuen Zeilen bekommt der Aufrufer und
/// speichert sie.
/// </summary>
public sealed class PersonMigrationResult
{
    public bool PersonChanged { get; init; }
    public PhoneContact? Phone { get; init; }
    public EmailContact? Email { get; init; }
}

/// <summary>
/// Einmalige Überführung der Personendaten auf das strukturierte Modell.
/// </summary>
public static class PersonMigration
{
    /// <summary>
    /// Trennt einen Anzeigenamen in Vor- und Nachname. Der letzte Teil ist der Nachname; ein
    /// einzelner Name wird zum Nachnamen.
    /// </summary>
    public static (string? GivenName, string? FamilyName) SplitDisplayName(string displayName)
    {
        // A null name is treated like an empty one and yields (null, null).
        var name = (displayName ?? string.Empty).Trim();
        if (name.Length == 0)
        {
            return (null, null);
        }

        // Splitting on null separators breaks at any whitespace; "Anna Maria Schulz" becomes given
        // name "Anna Maria" and family name "Schulz".
        var teile = name.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (teile.Length == 1)
        {
            return (null, teile[0]);
        }

        return (string.Join(' ', teile[..^1]), teile[^1]);
    }

    /// <summary>
    /// Überführt eine Person. Idempotent — was neue Struktur trägt, wird nicht noch einmal
    /// gesetzt.
    /// </summary>
    /// <param name="person">Die zu überführende Person (wird verändert).</param>
    /// <param name="hasPhones">Hat die Person schon Telefonzeilen? Dann nichts nachreichen.</param>
    /// <param name="hasEmails">Hat die Person schon E-Mail-Zeilen? Dann nichts nachreichen.</param>
    public static PersonMigrationResult Migrate(Person person, bool hasPhones, bool hasEmails)
    {
        ArgumentNullException.ThrowIfNull(person);

        var geaendert = false;

        // Die bisherige Einzelrolle wird in die Rollenliste übernommen.
        if (person.Roles.Count == 0)
        {
            // Copies the old single role only when the list is empty, so a rerun adds no
            // duplicate.
            person.Roles.Add(person.Role);
            geaendert = true;
        }

        // Nur überführen, was strukturiert fehlt — ein schon selbst gepflegter Name gewinnt
        // gegen eine nachträgliche Trennung des Anzeigenamens.
        if (string.IsNullOrWhiteSpace(person.GivenName) && string.IsNullOrWhiteSpace(person.FamilyName))
        {
            // Split runs only when both name parts are blank, so a partly maintained name is never
            // overwritten.
            var aufgetrennt = SplitDisplayName(person.DisplayName);
            if (aufgetrennt.GivenName is not null || aufgetrennt.FamilyName is not null)
            {
                person.GivenName = aufgetrennt.GivenName;
                person.FamilyName = aufgetrennt.FamilyName;
                geaendert = true;
            }
        }

        if (person.PrimaryAddress is null && !string.IsNullOrWhiteSpace(person.Address))
        {
            // The whole old address text goes into Street; it is not parsed into its parts.
            person.PrimaryAddress = new Address { Street = person.Address };
            // A person with an own address no longer uses the household address.
            person.UseHouseholdAddress = false;
            geaendert = true;
        }

        PhoneContact? phone = null;
        // The new phone row is returned, not attached to the person, so PersonChanged stays false
        // when only contact rows are created.
        if (!hasPhones && !string.IsNullOrWhiteSpace(person.Phone))
        {
            phone = new PhoneContact
            {
                PersonId = person.Id,
                Label = PhoneLabel.Mobile,
                RawNumber = person.Phone,
                NormalizedNumber = ContactUri.NormalizePhone(person.Phone, "+49"),
                IsPrimary = true,
            };
        }

        EmailContact? email = null;
        if (!hasEmails && !string.IsNullOrWhiteSpace(person.Email))
        {
            email = new EmailContact
            {
                PersonId = person.Id,
                Label = EmailLabel.Private,
                Address = person.Email,
                IsPrimary = true,
            };
        }

        // The caller must persist the person when PersonChanged is true and store any non-null
        // phone or email row.
        return new PersonMigrationResult { PersonChanged = geaendert, Phone = phone, Email = email };
    }
}
