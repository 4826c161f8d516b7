// Stands in for the TesseractOCR package's EngineMode (namespace TesseractOCR.Enums): the
// recognition engine to use, numbered as tesseract's --oem option.

namespace TesseractOCR.Enums;

public enum EngineMode
{
    /// <summary>The neural-network (LSTM) engine only.</summary>
    LstmOnly = 1,
}
