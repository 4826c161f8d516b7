namespace GalneRen.Core.Abstractions;

/// <summary>Ein Blob des Archivs: relativer Pfad und voller Inhalt.</summary>
public sealed record BlobFile(string RelativePath, byte[] Content);
