namespace GalneRen.Core.Abstractions;

/// <summary>Der Inhalt einer Sicherung als lesbares Dokument.</summary>
public sealed record BackupContentSummary(string Text);
