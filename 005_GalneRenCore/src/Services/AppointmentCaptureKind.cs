namespace GalneRen.Core.Services;

/// <summary>
/// Which capture to start from the appointment; the app opens the matching recorder / editor.
/// </summary>
public enum AppointmentCaptureKind
{
    /// <summary>
    /// Values follow declaration order from 0, so inserting a kind shifts every later value.
    /// </summary>
    Photo,
    Video,
    AudioMemo,
    Sketch,
    Document,
}
