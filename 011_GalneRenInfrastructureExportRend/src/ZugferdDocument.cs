namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// ZUGFeRD-Ergebnis: hybrides PDF/A-3 mit eingebetteter factur-x.xml UND zusätzlich
/// die rohe Factur-X-XML als separate Datei.
/// </summary>
public sealed record ZugferdDocument(string PdfFileName, byte[] Pdf, string XmlFileName, byte[] Xml);
