namespace GalneRen.Core.Services.Ai;

/// <summary>Keys of the signals carried alongside a streamed reply.</summary>
public static class AiStreamSignals
{
    /// <summary>
    /// Keys of signals sent next to the streamed text; producer and consumer must use the same
    /// strings, so do not rename them.
    /// </summary>
    public const string CapHitKey = "ai.capHit";

    public const string ContinueKey = "ai.continue";

    public const string LanguageKey = "ai.language";

    public const string RepetitionPenaltyKey = "ai.repetitionPenalty";
}
