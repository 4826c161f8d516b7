/*
 * Scan progress stages; declaration order gives values 0 (Preparing) through 4 (Completed).
 */
namespace GalneRen.Core.Abstractions.Export;

public enum CaseFileScanStage
{
    Preparing,
    Recognizing,
    Composing,
    Saving,
    Completed
}
