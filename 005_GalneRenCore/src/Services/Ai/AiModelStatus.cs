namespace GalneRen.Core.Services.Ai;

/// <summary>What the local chat needs before it can answer (ADR-0155).</summary>
public enum AiModelStatus
{
    /// <summary>Not set up yet. Opening the chat is always safe — nothing builds a model by itself.</summary>
    NotPrepared,

    /// <summary>Fetching the model over the network.</summary>
    Downloading,

    /// <summary>Loading a copy that is already on disk. Seconds rather than minutes, and offline.</summary>
    Preparing,

    /// <summary>Loaded and able to answer.</summary>
    Ready,

    /// <summary>This platform build does not carry a model the app could run, and never will.</summary>
    Unavailable,

    /// <summary>It could not be prepared. The app keeps working without it.</summary>
    Failed,
}
