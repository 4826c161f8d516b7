using GalneRen.Infrastructure.Security;

namespace GalneRen.Infrastructure.Backup;

/// <summary>
/// The decrypted content of a backup as handed to a restore target: its header and the database
/// file's bytes.
/// </summary>
public sealed record BackupPayload(BackupHeader Header, byte[] Database);
