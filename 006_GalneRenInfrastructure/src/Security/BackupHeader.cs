/*
 * Immutable record of a format version, schema version, app version and creation time in Unix
 * milliseconds.
 */
namespace GalneRen.Infrastructure.Security;

public sealed record BackupHeader(byte FormatVersion, int SchemaVersion, long CreatedAtUnixMs, string AppVersion);
