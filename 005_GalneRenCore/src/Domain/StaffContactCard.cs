namespace GalneRen.Core.Domain;

using GalneRen.Core.Services.Sharing;

/// <summary>
/// Die Kontaktkarte eines Mitarbeiters im eigenen Firmenkreis — der lokale Adressbuch-Record zur
/// Server-Person (<c>ContactCard</c>). Die eigene Karte und die verwalteter Nutzer sind markiert
/// (<see cref="IsOwn"/>/<see cref="IsManaged"/>); Arbeitsdaten sind vom Client editierbare Kopien mit Revision
/// und Konfliktbasis. Keine freien Dokumente: nur ein Notizfeld (ADR 0010).
/// </summary>
public sealed class StaffContactCard : EntityBase
{
    /// <summary>Die eigene Karte des Nutzers.</summary>
    public bool IsOwn
    {
        get;
        set;
    }

    /// <summary>Ein verwalteter User.</summary>
    public bool IsManaged
    {
        get;
        set;
    }

    // Server-Kontaktkarte.
    public Guid? ServerUserId
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string DisplayName
    {
        get;
        set;
    } = string.Empty;

    /// <summary>Die Freigabe des verwalteten Nutzers fürs Team.</summary>
    public bool ShareEnabled
    {
        get;
        set;
    } = true;

    /// <summary>Serverfeld <c>ShareEnabled</c>; null, solange der Server das Feld nicht geliefert hat.</summary>
    public bool? ServerShareEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// Dieser Anbieter erlaubt die Übernahme; nur ein ausdrückliches Nein des Servers blockiert.
    /// </summary>
    public bool SharingAllowedByProvider
    {
        // Null and true both allow sharing. Only an explicit false from the server blocks it.
        get => ServerShareEnabled != false;
    }

    [Classified(DataSensitivity.Operational)]
    public string? JobTitle
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? OrganizationName
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? Department
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? OfficePhone
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? MobilePhone
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? Email
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? Website
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public Address? Address
    {
        get;
        set;
    }
    public List<AvailabilitySlot> Availability { get; set; } = [];
    [Classified(DataSensitivity.Operational)]
    public string? AvailabilityNote
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? EmergencyContact
    {
        get;
        set;
    }
    [Classified(DataSensitivity.Operational)]
    public string? Note
    {
        get;
        set;
    }

    // Sync-Revisionsmodell: SyncedAt markiert den Stand als schon auf den Server übermittelt.
    public long Revision
    {
        get;
        set;
    }
    public DateTimeOffset? SyncedAt
    {
        get;
        set;
    }

    /// <summary>
    /// Hard Conflict: Server-Stand und lokaler Stand wurden seit der gemeinsamen Basis beide geändert — die lokalen
    /// Änderungen bleiben erhalten, die Zusammenführung macht der Nutzer bewusst;
    /// <see cref="ServerRevision"/> trägt den zuletzt gemeinsamen Stand.
    /// </summary>
    public bool HasSyncConflict
    {
        get;
        set;
    }

    /// <summary>
    /// Der gemeinsame Basisstand bei einem Konflikt.
    /// </summary>
    public long? ServerRevision
    {
        get;
        set;
    }

    /// <summary>
    /// Edit-Ingress für den UI-Pfad: der Entwurf ersetzt die Arbeitsdaten. <paramref name="editedFrom"/> ist der
    /// <see cref="ContactCardFingerprint"/> des Stands, von dem aus bearbeitet wurde (null = ungeprüft). Weicht der
    /// aktuelle Stand davon ab, wird ein Konflikt mit der bisherigen Basis markiert; sonst gilt die Karte als lokal
    /// bearbeitet (<see cref="MarkLocallyEdited"/>).
    /// </summary>
    public void ApplyEditFrom(StaffContactCard draft, string? editedFrom)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // Computed before TakeContentFrom runs; afterwards the fingerprint would reflect the draft
        // and never look stale. A null editedFrom skips the check entirely.
        var basisStale = editedFrom is not null && ContactCardFingerprint.Of(this) != editedFrom;
        // An existing conflict base takes precedence over the current revision, so a repeated
        // stale edit keeps the older common base.
        var fingerprintBase = ServerRevision ?? Revision;
        // The draft content is applied in both branches, so local edits are never discarded on a
        // conflict.
        TakeContentFrom(draft);
        if (basisStale)
        {
            // Clearing SyncedAt keeps the conflicting card pending rather than marked as already
            // sent.
            HasSyncConflict = true;
            ServerRevision = fingerprintBase;
            SyncedAt = null;
        }
        else
        {
            MarkLocallyEdited();
        }
    }

    /// <summary>
    /// "Ich habe lokal geaendert" (Edit-Ingress): hebt eine Konfliktbasis in den Arbeitsstand, loest den Konflikt
    /// und nimmt die Karte aus dem synchronisierten Stand.
    /// </summary>
    public void MarkLocallyEdited()
    {
        if (HasSyncConflict)
        {
            // The conflict base is promoted into the working revision. For example, ServerRevision
            // 7 and Revision 9 become Revision 7, and the conflict is cleared.
            Revision = ServerRevision ?? Revision;
            HasSyncConflict = false;
        }
        SyncedAt = null;
    }

    /// <summary>
    /// Übernimmt den Sync-Stand (Revision, Konfliktbasis, Sync-Zeitpunkt) und die Verwaltungs-Markierung einer
    /// gespeicherten Karte; die Inhaltsfelder bleiben unberührt.
    /// </summary>
    public void TakeSyncStateFrom(StaffContactCard stored)
    {
        ArgumentNullException.ThrowIfNull(stored);
        // Copies only sync fields and IsManaged. Content is left to TakeContentFrom, so the two
        // can be combined in either order.
        Revision = stored.Revision;
        ServerRevision = stored.ServerRevision;
        HasSyncConflict = stored.HasSyncConflict;
        SyncedAt = stored.SyncedAt;
        IsManaged = stored.IsManaged;
    }

    /// <summary>
    /// Content-only Apply: bestehende Instanz behalten, Inhaltsfelder übernehmen; Revision und Sync-Stand bleiben
    /// unberührt.
    /// </summary>
    public void TakeContentFrom(StaffContactCard other)
    {
        ArgumentNullException.ThrowIfNull(other);
        // Applying a card to itself changes nothing.
        if (ReferenceEquals(other, this))
        {
            return;
        }
        // Only fills in a missing server id; an existing one is never overwritten.
        ServerUserId ??= other.ServerUserId;
        // IsOwn can be set by an apply but never cleared by one.
        IsOwn = other.IsOwn || IsOwn;
        DisplayName = other.DisplayName;
        JobTitle = other.JobTitle;
        OrganizationName = other.OrganizationName;
        Department = other.Department;
        OfficePhone = other.OfficePhone;
        MobilePhone = other.MobilePhone;
        Email = other.Email;
        Website = other.Website;
        Address = other.Address;
        // This assigns the same list instance, not a copy, so later changes to the other card's
        // list show up here.
        Availability = other.Availability;
        AvailabilityNote = other.AvailabilityNote;
        EmergencyContact = other.EmergencyContact;
        Note = other.Note;
        ShareEnabled = other.ShareEnabled;
    }

    /// <summary>
    /// "Ist jemand erreichbar?" — die Anzeige zeigt die Karte erst ab irgendeinem Kontaktweg.
    /// </summary>
    public bool HasContactDetails
    {
        // Only phone numbers, email or a non-empty address count. Website, availability and notes
        // alone do not make the card shown.
        get =>
            !string.IsNullOrWhiteSpace(OfficePhone)
            || !string.IsNullOrWhiteSpace(MobilePhone)
            || !string.IsNullOrWhiteSpace(Email)
            || (Address is { IsEmpty: false });
    }
}

/// <summary>Ein Wochenblock wiederkehrender Abwesenheit/Sprechzeit (<c>DayOfWeek</c>/<c>TimeOnly</c>).</summary>
public sealed class AvailabilitySlot
{
    /// <summary>Gültig nur, wenn das Ende nach dem Beginn liegt.</summary>
    public bool IsValid => To > From;

    public DayOfWeek Day { get; set; } = DayOfWeek.Monday;
    public TimeOnly From { get; set; } = new(9, 0);
    public TimeOnly To { get; set; } = new(12, 0);
}
