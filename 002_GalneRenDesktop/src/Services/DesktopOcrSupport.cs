using System;
using System.Runtime.InteropServices;
using GalneRen.Core.Abstractions.Export;

namespace GalneRen.Desktop.Services;

/// <summary>Operating systems the desktop OCR stack is chosen among.</summary>
public enum DesktopOcrOperatingSystem
{
    Windows,
    MacOS,
    Linux,   // no shipped native OCR wiring: honestly unavailable
    Other,
}

/// <summary>The native text-recognition mechanism used on the desktop.</summary>
public enum DesktopOcrEngine
{
    /// <summary>Not available on the host machine — names are typed by hand.</summary>
    Unavailable,

    /// <summary>TesseractOCR, shipped with a bundled <c>tessdata</c> (offline, no service).</summary>
    Tesseract,

    /// <summary>The macOS Vision framework.</summary>
    MacVision,

    /// <summary>The Windows Runtime OCR engine (<c>Windows.Media.Ocr</c>) on the modern TFM.</summary>
    WindowsMediaOcr,

    /// <summary>The legacy desktop build on ARM64, where OCR is deferred.</summary>
    LegacyArm64Deferred,
}

/// <summary>
/// The desktop OCR mechanism and its availability — a pure selection a test covers per
/// platform, the same shape as <see cref="WindowsOcrPlanning"/> beside
/// <see cref="WindowsMediaOcrImageTextRecognizer"/>.
///
/// Export names are a convenience, not a safety path: if the mechanism is unavailable on
/// a host, the export falls back honestly (blank signature fields, nothing inferred) —
/// a user correction is never blocked.
/// </summary>
public static class DesktopOcrSupport
{
    /// <summary>The mechanism selected for this machine, fixed for the process.</summary>
    public static DesktopOcrEngine Engine { get; } = Select(
        CurrentOperatingSystem(),
        RuntimeInformation.ProcessArchitecture,
#if WINDOWS_MEDIA_OCR
        WindowsMediaOcrImageTextRecognizer.IsSupportedBuild);
#else
        false);
#endif

    /// <summary>Whether names can be recognized at all here (engine wired and data present).</summary>
    public static bool IsAvailable => Engine switch
    {
        DesktopOcrEngine.Unavailable => false,
#if WINDOWS_MEDIA_OCR
        DesktopOcrEngine.WindowsMediaOcr => WindowsMediaOcrImageTextRecognizer.HasRecognizerLanguage(),
#endif
        _ => true,
    };

    /// <summary>
    /// Why nothing works, for the settings view and tooltips. True only on a platform with
    /// no shipped native OCR wiring; a present platform with missing data is not
    /// "unsupported" but <see cref="IsLanguageMissing"/>.
    /// </summary>
    public static bool IsPlatformUnsupported => Engine == DesktopOcrEngine.Unavailable;

    /// <summary>True on a Windows RT-capable host without an OCR language installed.</summary>
    public static bool IsLanguageMissing =>
#if WINDOWS_MEDIA_OCR
        Engine == DesktopOcrEngine.WindowsMediaOcr && !WindowsMediaOcrImageTextRecognizer.HasRecognizerLanguage();
#else
        false;
#endif

    /// <summary>
    /// The engine for an operating system and process architecture — pure, so every platform
    /// is reachable from a test without leaving this machine.
    /// </summary>
    public static DesktopOcrEngine Select(
        DesktopOcrOperatingSystem os,
        Architecture processArchitecture,
        bool windowsMediaOcrBuilt) => os switch
    {
        DesktopOcrOperatingSystem.MacOS => DesktopOcrEngine.MacVision,
        DesktopOcrOperatingSystem.Windows when processArchitecture == Architecture.Arm64
            => windowsMediaOcrBuilt ? DesktopOcrEngine.WindowsMediaOcr : DesktopOcrEngine.Unavailable,
        DesktopOcrOperatingSystem.Windows => DesktopOcrEngine.Tesseract,
        _ => DesktopOcrEngine.Unavailable,
    };

    public static DesktopOcrOperatingSystem CurrentOperatingSystem()
    {
        if (OperatingSystem.IsMacOS())
        {
            return DesktopOcrOperatingSystem.MacOS;
        }

        if (OperatingSystem.IsWindows())
        {
            return DesktopOcrOperatingSystem.Windows;
        }

        return OperatingSystem.IsLinux() ? DesktopOcrOperatingSystem.Linux : DesktopOcrOperatingSystem.Other;
    }
}
