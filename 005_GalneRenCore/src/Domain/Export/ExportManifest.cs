using System;
using System.Collections.Generic;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Das Begleitmanifest jedes Export-Archivs (F1-003, F3-002 lokal, QS-1.0-COMP-057..059):
/// Exportzeitpunkt, Version, Dateiliste, Versionskennungen der Dokumentationen. Es enthält
/// keine patientenidentifizierenden Inhalte (QS-1.0-SR-012); sein Schema ist belegt und
/// wird nicht unangekündigt geändert.
/// </summary>
public sealed record ExportManifest
{
    public string SchemaVersion { get; init; } = "1.0";
    public string Application { get; init; } = "GalneRen";
    public string ApplicationVersion { get; init; } = "1.1.0";
    /// <summary>
    /// Each new instance gets a fresh lowercase hyphenated 36-character id. A with-expression
    /// copies the existing value instead of generating a new one.
    /// </summary>
    public string ExportId { get; init; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Left empty unless the caller sets it. Nothing here fills in a timestamp.
    /// </summary>
    public string CreatedAtUtc { get; init; } = string.Empty;
    public string? CaseReference { get; init; }
    /// <summary>
    /// Defaults to an empty list, so serialization writes an empty array instead of null when no
    /// files are listed.
    /// </summary>
    public IReadOnlyList<ExportManifestDocument> Documents { get; init; } = Array.Empty<ExportManifestDocument>();
}

/// <summary>
/// Ein Eintrag der Dateiliste — die Dokumentart trägt ihre stabile Kennung (DEC-021)
/// statt der früheren Bildschirmbezeichnung.
/// </summary>
public sealed record ExportManifestDocument(
    string DocumentType,
    string Format,
    string FileName,
    int Version);
