namespace GalneRen.Core.Services.Ai;

/// <summary>Reviews and checks documentation on the device (ADR-0153).</summary>
public interface ILocalTextGenerator
{
    /// <summary>Whether a model is attached. Nothing calls the generator until a word is actually wanted.</summary>
    bool IsAvailable { get; }

    /// <summary>Produces a draft text from fixed <paramref name="instructions"/> and the given
    /// <paramref name="content"/>, both already assembled. Callers must have checked
    /// <see cref="IsAvailable"/>.</summary>
    Task<string> GenerateAsync(string instructions, string content, int maxOutputTokens = 700, CancellationToken ct = default);
}
