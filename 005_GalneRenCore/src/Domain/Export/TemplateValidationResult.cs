using System.Collections.Generic;

namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Das Prüfergebnis einer Vorlage vor der Übernahme in den Arbeitsbereich
/// (F2-002.1, QS-1.0-INF-005). Platzhalter-Zeichenketten werden auf PDFs nicht
/// ausgewertet (SR-WS-001):
/// <list type="bullet">
/// <item><description>eine DOCX-Vorlage wird als geprüftes Word-Dokument behandelt
/// (nach DEC-010, ergänzt 2026-07-05); Makrovorlagen und Vorlagen mit Attributen
/// ungeklärter Plattformsemantik liefert die lokale Bibliothek nicht aus
/// (<see cref="ContainsMacros"/>);</description></item>
/// <item><description>eine interaktive PDF-Vorlage trägt unveränderliche Felder
/// (<see cref="FormFields"/>), die deren in der App bekannte stabile Felder
/// bestehender Dokumentationen sein müssen;</description></item>
/// <item><description>ein nicht deklariertes PDF wird nur als geschlossene, bekannte
/// Dokumentation übernommen — die Übernahmeausschlüsse des R12-Kopierbelegs
/// (F2-007.0) auf Byte-Ebene (kein <c>/AcroForm</c>, <c>/OpenAction</c>,
/// <c>/AA</c>, <c>/JavaScript</c> oder <c>/JS</c>, kein <c>/EmbeddedFile</c>,
/// keine abgelegte Datei).</description></item>
/// </list>
/// </summary>
public sealed record TemplateValidationResult(
    bool IsValid,
    IReadOnlyList<string> Placeholders,
    string? Error = null,
    bool ContainsMacros = false,
    IReadOnlyList<PdfFormField>? FormFields = null,
    // GE020-056: Der fachliche Ablehnungsgrund steht bereits in der Prüfung (DEC-041), nicht in
    // GE020-074.0 Z. 29 — der Ursachenausweis geht aus der Prüfung hervor.
    TemplateValidationFailure Failure = TemplateValidationFailure.None);
