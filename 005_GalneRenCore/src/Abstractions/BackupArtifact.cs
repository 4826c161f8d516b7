namespace GalneRen.Core.Abstractions;

/// <summary>Eine fertige, mit Passwort gesicherte Sicherungsdatei.</summary>
public sealed record BackupArtifact(string FileName, byte[] Content);
