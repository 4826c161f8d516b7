/*
 * Lists the two export formats: HTML and plain text.
 */
namespace GalneRen.Core.Abstractions;

public enum DocumentExportFormat
{
    Html,
    PlainText,
}
