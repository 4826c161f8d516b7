/*
 * Answers chats without a model by building a localized reply from the last user message. Both
 * response methods call Answer; the streaming method splits that reply at spaces and sends each
 * word with a trailing space.
 */
using Microsoft.Extensions.AI;

namespace GalneRen.Core.Services.Ai;

/// <summary>
/// Offline-Fallback ohne Modell-Download: gibt aus der letzten Nutzereingabe eine einfache,
/// klar als heuristisch gekennzeichnete Antwort zurueck — ehrlich statt zu halluzinieren.
/// </summary>
public sealed class HeuristicChatClient : IChatClient
{
    public ChatClientMetadata Metadata { get; } = new ChatClientMetadata("GalneRen.Heuristik");

    public object? GetService(Type serviceType, object? serviceKey = null) =>
        serviceType == typeof(ChatClientMetadata) ? Metadata : null;

    public async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
    {
        // Awaiting an already completed task lets the method stay async while returning a finished
        // result.
        await Task.CompletedTask.ConfigureAwait(false);
        return new ChatResponse(new ChatMessage(ChatRole.Assistant, Answer(messages)));
    }

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(
        IEnumerable<ChatMessage> messages, ChatOptions? options = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var word in Answer(messages).Split(' '))
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return new ChatResponseUpdate(ChatRole.Assistant, word + " ");
            // Waits 12 ms after each word; a cancellation during the wait throws from Task.Delay.
            await Task.Delay(12, cancellationToken).ConfigureAwait(false);
        }
    }

    private static string Answer(IEnumerable<ChatMessage> messages)
    {
        var last = messages.LastOrDefault(m => m.Role == ChatRole.User)?.Text ?? "";
        var intro = Localization.AiStrings.Get("Ai_Heuristic_Intro");
        var disclaimer = Localization.AiStrings.Get("Ai_Disclaimer");

        // Inputs under 200 characters get only the intro and disclaimer. This includes the case
        // with no user message, which gives an empty string.
        if (last.Length < 200)
        {
            return intro + "\n\n" + disclaimer;
        }

        // Splits at sentence marks and newlines and drops blank pieces. For example, "A. B! C? D"
        // gives four parts, and the first three become bullet lines.
        var sentences = last.Split(['.', '!', '?', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var overview = string.Join("\n", sentences.Take(3).Select(s => "• " + s));
        return intro + "\n\n" + Localization.AiStrings.Get("Ai_Heuristic_Overview") + "\n" + overview + "\n\n" + disclaimer;
    }

    public void Dispose() { }
}
