using GalneRen.Core.Abstractions;
using SQLite;

namespace GalneRen.Infrastructure.Persistence;

/// <summary>
/// Hält fest, ob die geöffnete Datenbank von einer neueren App-Version geschrieben wurde.
/// Ist das so, bleibt der Speicher gesperrt: jeder Repository-Zugriff wirft, damit diese
/// Version nichts liest, was sie nicht versteht, und nichts überschreibt.
/// </summary>
public sealed class SchemaCompatibilityGuard
{
    /// <summary>
    /// Key of the row in <see cref="StoreMetaRow"/> that holds the data shape version.
    /// </summary>
    public const string SchemaVersionKey = "schema_version";

    private readonly int _supportedVersion;
    private volatile IncompatibleDataException? _blocked;

    public SchemaCompatibilityGuard(int supportedVersion)
    {
        _supportedVersion = supportedVersion;
    }

    /// <summary>True once a newer stored version was found; stays true for this instance.</summary>
    public bool IsBlocked => _blocked is not null;

    /// <summary>Throws the recorded incompatibility, if any.</summary>
    public void ThrowIfBlocked()
    {
        if (_blocked is { } blocked) throw blocked;
    }

    /// <summary>
    /// Reads the stored version. A newer one blocks the store and throws; an older or missing one
    /// is raised to the supported version, so the next start sees this build's number.
    /// </summary>
    public void Check(SQLiteConnection db)
    {
        db.CreateTable<StoreMetaRow>();
        var stored = db.Find<StoreMetaRow>(SchemaVersionKey);
        var found = stored is not null && int.TryParse(stored.Value, System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
        if (found > _supportedVersion)
        {
            _blocked = new IncompatibleDataException();
            throw _blocked;
        }

        if (found < _supportedVersion)
            db.InsertOrReplace(new StoreMetaRow
            {
                Key = SchemaVersionKey,
                Value = _supportedVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
    }
}

/// <summary>
/// Plain key/value facts about the store itself (no case data).
/// </summary>
public sealed class StoreMetaRow
{
    [PrimaryKey] public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
