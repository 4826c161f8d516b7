/*
 * Watermark choices; None at 0 means no watermark and is the default.
 */
namespace GalneRen.Core.Domain.Export;

public enum WatermarkKind
{
    None = 0,
    Draft = 1,
    Internal = 2,
    Confidential = 3,
    Pseudonymized = 4
}
