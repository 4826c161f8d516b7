using System.Globalization;
using Microsoft.Extensions.AI;

namespace GalneRen.Core.Services.Ai;

/// <summary>
/// Writes drafts with the local model (ADR-0153): the fixed instructions go in as the system
/// message, the assembled content as the user message, and the completed answer comes back
/// cleaned up.
/// </summary>
public sealed class LocalTextGenerator : ILocalTextGenerator
{
    private readonly ILocalAiModel _model;

    public LocalTextGenerator(ILocalAiModel model) => _model = model;

    /// <summary>
    /// Only a model already on the device counts: asking never starts a download.
    /// </summary>
    public bool IsAvailable => !_model.RequiresDownload && _model.State.Status != AiModelStatus.Unavailable;

    public async Task<string> GenerateAsync(string instructions, string content, int maxOutputTokens = 700, CancellationToken ct = default)
    {
        var client = await _model.EnsureReadyAsync(null, ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException(_model.State.Message ?? _model.State.Status.ToString());

        var options = new ChatOptions
        {
            MaxOutputTokens = maxOutputTokens,
            // The answer is asked for in the UI language (see LanguageName), so a drift away from
            // it is cut by the model's client.
            AdditionalProperties = new() { [AiStreamSignals.LanguageKey] = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName },
        };
        var response = await client.GetResponseAsync(
            [new ChatMessage(ChatRole.System, instructions), new ChatMessage(ChatRole.User, content)],
            options, ct).ConfigureAwait(false);

        return AiAnswerCleanup.CollapseDoubledLineEnds(AiAnswerCleanup.StripDanglingStub(response.Text));
    }

    /// <summary>
    /// The English name of the culture's language for the instructions, without the region:
    /// de-DE gives "German". The invariant culture gives "English".
    /// </summary>
    public static string LanguageName(CultureInfo culture)
    {
        var neutral = culture.IsNeutralCulture ? culture : culture.Parent;
        return neutral.Equals(CultureInfo.InvariantCulture) ? "English" : neutral.EnglishName;
    }
}
