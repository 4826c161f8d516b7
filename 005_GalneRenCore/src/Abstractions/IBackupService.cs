namespace GalneRen.Core.Abstractions;

/// <summary>
/// Every read path validates and decrypts first; only the restore methods write, and they replace
/// the whole database.
/// </summary>
public interface IBackupService
{
    /// <summary>Backup der gesamten Datenbank, gesichert mit Passwort.</summary>
    Task<BackupArtifact> CreateBackupAsync(string password, CancellationToken ct = default);

    /// <summary>
    /// Lesen der in der Header enthaltenen Werte, falls möglich.
    /// Mit einer falschen Passphrase wird <see cref="BackupException" /> mit
    /// <see cref="BackupError.WrongPassword" /> geworfen; eine unbekannte
    /// Version mit <see cref="BackupError.UnsupportedVersion" />.
    /// </summary>
    Task<BackupInfo> InspectAsync(byte[] content, CancellationToken ct = default);

    /// <summary>
    /// Der erschöpfende Inhalt einer Sicherung — alle Fälle, Dokumente und
    /// die gesamte Fieldbook-Historie — als lesbares Dokument. Validiert und
    /// entschlüsselt wie <see cref="InspectAsync" />; geschrieben wird nichts.
    /// </summary>
    Task<BackupContentSummary> PreviewAsync(byte[] content, string password,
        CancellationToken ct = default);

    /// <summary>
    /// Ersetzt die aktuelle Datenbank. Die heutige wird zuerst gesichert
    /// (<c>Path.ChangeExtension(_path, ".pre-restore.ddb")</c>).
    /// Nach dem Wiederherstellen können die in der Sicherung gespeicherten
    /// Anmeldeinformationen, die Nutzerliste, Einstellungen, Kalenderzuordnungen
    /// SOowie Auto-Locks / Biometric-Einstellungen verändert sein.
    /// </summary>
    Task RestoreAsync(byte[] content, string password, CancellationToken ct = default);

    /// <summary>
    /// Restore from a Datei that was already written to the Aktuellen Anwendungsdatendatei. The
    /// plaintext is never handed to a byte array, so a large database costs
    /// ADR 0008 §5 of the RestorePlan commits to exactly this: the amount handed across cannot grow with
    /// the database it carries.
    /// </summary>
    Task RestoreFromFileAsync(string path, string password, CancellationToken ct = default);

    /// <summary>
    /// Komplettiert eine nach einem Absturz unvollendet gebliebene
    /// Wiederherstellung. Ohne diesen Aufruf bleibt der eigene
    /// Dateisatz der Datenbank nach einem Neustart unbrauchbar.
    /// </summary>
    Task RecoverInterruptedRestoreAsync(CancellationToken ct = default);
}
