/*
 * Fixed numeric limits for scanning case file pages.
 */
namespace GalneRen.Core.Abstractions.Export;

public static class CaseFileScanLimits
{
    public const int MaxPages = 100;
    /// <summary>
    /// 40 × 1024 × 1024 = 41,943,040 bytes; the L suffix makes the product a long.
    /// </summary>
    public const long MaxPageBytes = 40L * 1024 * 1024;
    public const int MaxLongEdgePixels = 3000;
    public const int JpegQuality = 80;
    public const int MaxExtractedLength = 200000;
}
