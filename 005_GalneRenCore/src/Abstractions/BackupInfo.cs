namespace GalneRen.Core.Abstractions;

/// <summary>Die Werte aus dem Kopf einer Sicherungsdatei.</summary>
public sealed record BackupInfo(int FormatVersion, DateTimeOffset CreatedAt);
