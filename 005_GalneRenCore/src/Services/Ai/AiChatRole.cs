namespace GalneRen.Core.Services.Ai;

/// <summary>Who sent one message in a chat.</summary>
public enum AiChatRole
{
    /// <summary>The person using the app.</summary>
    User,

    /// <summary>The local model.</summary>
    Assistant,
}
