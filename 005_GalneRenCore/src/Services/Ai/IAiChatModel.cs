namespace GalneRen.Core.Services.Ai;

// Repeats AiModelStatus and AiChatRole, built from AiModelStatus.cs and AiChatRole.cs.
#if false
/// <summary>
/// Availability and download state of the AI model.
/// </summary>
public enum AiModelStatus
{
    /// <summary>Not prepared on this device. A download may be possible.</summary>
    NotReady,

    /// <summary>Being downloaded and prepared.</summary>
    Downloading,

    /// <summary>Ready to answer.</summary>
    Ready,

    /// <summary>Not available on this device or build.</summary>
    Unavailable,

    /// <summary>Preparing or answering failed.</summary>
    Failed,
}

/// <summary>
/// Who said what in the chat history.
/// </summary>
public enum AiChatRole
{
    /// <summary>The person using the app.</summary>
    User,

    /// <summary>The AI assistant.</summary>
    Assistant,
}

#endif

/// <summary>
/// One earlier chat turn.
/// </summary>
public sealed record AiChatTurn(AiChatRole Role, string Text);

/// <summary>
/// Current model state as shown in settings.
/// </summary>
public sealed record AiModelState(
    AiModelStatus Status,
    string BackendName,
    double Progress = 0,
    string? Message = null)
{
    /// <summary>Whether chatting is currently possible.</summary>
    public bool CanChat => Status == AiModelStatus.Ready;

    /// <summary>State when no model is available on this platform.</summary>
    public static AiModelState Unavailable(string backend, string? message = null) =>
        new(AiModelStatus.Unavailable, backend, Message: message);
}
