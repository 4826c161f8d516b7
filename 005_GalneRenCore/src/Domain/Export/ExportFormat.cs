namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Pdf = 0 is the default format; explicit numbers keep each format stable.
/// </summary>
public enum ExportFormat
{
    Pdf = 0,
    Docx = 1,
    Xlsx = 2,
    Csv = 3,
    Json = 4,
    Png = 5,
    Ink = 6,
    /// <summary>A filled PDF form kept as the source of a document.</summary>
    FormPdf = 7,
    /// <summary>A rich note's source (JSON), kept beside its rendered files.</summary>
    RichNote = 8,
    Xml = 9,
    Zip = 10
}
