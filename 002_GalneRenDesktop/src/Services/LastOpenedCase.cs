using System;
using System.Text.Json;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Zustand: welcher Fall war zuletzt im Detail geöffnet.
/// </summary>
public sealed class LastOpenedCase
{
    /// <summary>
    /// Null means no case has been opened in detail yet.
    /// </summary>
    public Guid? CaseId { get; set; }
}
