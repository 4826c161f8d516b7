/*
 * Possible outcomes of text recognition during a case file scan.
 */
namespace GalneRen.Core.Abstractions.Export;

public enum CaseFileScanOcrStatus
{
    Recognized,
    NoTextFound,
    Unavailable,
    Skipped
}
