using System;
using System.Collections.Generic;
using GalneRen.Core.Domain.Export;
using QRCoder;
using Loc = GalneRen.Core.Localization.CoreStrings;

// ============================================================================
// modules/GalneRen.Documents.Rendering/IdentificationQr.cs
//
// Maschinenlesbare Verifikation eines Exports.
//
// Der QR-Code nennt die Nutzlast der Identifikation (Nummer, Version,
// Prüfsumme). Diese Datei erzeugt nur Nutzlast-Bytes und lesbare Zeilen;
// sie prüft nichts.
// ============================================================================

namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>Erzeugt den Verifikations-QR-Code einer Identifikation.</summary>
public static class IdentificationQr
{
    /// <summary>PNG-Bytes des QR-Codes (Error-Correction M reicht für Druck;
    /// 4px/Modul ist für Footer-Größe gut).</summary>
    public static byte[] Png(DocumentIdentification identification, int pixelsPerModule = 4)
    {
        // Null is rejected up front instead of surfacing later as a QR generation error.
        ArgumentNullException.ThrowIfNull(identification);

        using var generator = new QRCodeGenerator();
        // Error correction level M recovers about 15 percent of damaged modules.
        using var data = generator.CreateQrCode(identification.QrPayload, QRCodeGenerator.ECCLevel.M);
        var png = new PngByteQRCode(data);
        // Image size scales with pixelsPerModule, e.g. a 25-module code at 4 px is 100 px wide
        // before the quiet zone.
        return png.GetGraphic(pixelsPerModule);
    }

    /// <summary>Lesbare Kennzeichnungs-Zeilen des Footers – genau das, was
    /// ein Mensch mit dem QR-Scan abgleichen kann.</summary>
    public static IReadOnlyList<KeyValuePair<string, string>> Lines(DocumentIdentification identification)
    {
        ArgumentNullException.ThrowIfNull(identification);

        // Version uses invariant culture so the printed number matches the QR payload regardless
        // of UI language.
        var lines = new List<KeyValuePair<string, string>>
        {
            new(S("Doc_IdentNumber"), identification.Number),
            new(S("Doc_IdentVersion"), identification.Version.ToString(System.Globalization.CultureInfo.InvariantCulture)),
        };
        // The previous number and the verification link appear only when set, so a first version
        // shows no empty rows.
        if (!string.IsNullOrEmpty(identification.PreviousNumber))
        {
            lines.Add(new(S("Doc_IdentPrevious"), identification.PreviousNumber));
        }
        lines.Add(new(S("Doc_IdentExportedAt"), identification.ExportedAtText));
        lines.Add(new(S("Doc_IdentChecksum"), identification.ContentSha256));
        // The method code is static, identical for all identifications.
        lines.Add(new(S("Doc_IdentMethod"), DocumentIdentification.Canonicalization));
        if (!string.IsNullOrEmpty(identification.VerificationUrl))
        {
            lines.Add(new(S("Doc_IdentVerifyUrl"), identification.VerificationUrl));
        }
        return lines;
    }

    /// <summary>Einzeilige Kurzfassung der Identifikation.</summary>
    public static string Summary(DocumentIdentification identification)
    {
        // No null check here, unlike Png and Lines; a null identification throws when its members
        // are read.
        var parts = new List<string>
        {
            S("Doc_IdentNumber") + ": " + identification.Number,
            $"{S("Doc_IdentVersion")} {identification.Version}",
        };
        if (!string.IsNullOrEmpty(identification.PreviousNumber))
        {
            parts.Add(S("Doc_IdentPrevious") + ": " + identification.PreviousNumber);
        }
        parts.Add(S("Doc_IdentExportedAt") + ": " + identification.ExportedAtText);
        // The checksum is left out of the summary; ChecksumLine prints it separately.
        return string.Join("  ·  ", parts);
    }

    /// <summary>Volle Prüfsumme für die kurze Zusatzzeile unter dem QR.</summary>
    public static string ChecksumLine(DocumentIdentification identification)
        => S("Doc_IdentChecksum") + ": " + identification.ContentSha256;

    private static string S(string key) => Loc.Get(key);
}
