using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using GalneRen.Core.Services.Ai;
using Microsoft.Extensions.AI;
using Microsoft.ML.OnnxRuntimeGenAI;

namespace GalneRen.Ai.Onnx;

/// <summary>
/// Chat client over a verified ONNX Runtime GenAI model folder (genai_config.json, weights,
/// tokenizer). The prompt is built with the model's own chat template, the tokens are decoded one
/// by one and streamed out. The <see cref="AiStreamSignals"/> travel in the additional properties:
/// the language and the repetition penalty in, the cap hit out.
/// </summary>
public sealed class OnnxGenAiChatClient : IChatClient
{
    /// <summary>Output tokens when the caller sets no limit.</summary>
    private const int DefaultMaxOutputTokens = 1024;

    private readonly Model _model;
    private readonly Tokenizer _tokenizer;
    private readonly ChatClientMetadata _metadata;

    /// <summary>Loads the model and its tokenizer; throws when the folder holds no usable model.</summary>
    public OnnxGenAiChatClient(string modelDirectory)
    {
        _model = new Model(modelDirectory);
        try
        {
            _tokenizer = new Tokenizer(_model);
        }
        catch
        {
            _model.Dispose();
            throw;
        }

        _metadata = new ChatClientMetadata("onnxruntime-genai",
            defaultModelId: Path.GetFileName(Path.TrimEndingDirectorySeparator(modelDirectory)));
    }

    public object? GetService(Type serviceType, object? serviceKey = null) =>
        serviceKey is not null ? null
        : serviceType == typeof(ChatClientMetadata) ? _metadata
        : serviceType.IsInstanceOfType(this) ? this
        : null;

    public async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
        => await GetStreamingResponseAsync(messages, options, cancellationToken).ToChatResponseAsync(cancellationToken).ConfigureAwait(false);

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(
        IEnumerable<ChatMessage> messages, ChatOptions? options = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var history = messages.ToList();
        var maxOutput = options?.MaxOutputTokens ?? DefaultMaxOutputTokens;
        // The language the answer must keep: the caller's, else the one the last user message is
        // written in. Null (too little text, no clear leader) switches the drift cut off.
        var language = Signal(options, AiStreamSignals.LanguageKey) as string
            ?? LanguageDrift.DetectPrimary(history.LastOrDefault(m => m.Role == ChatRole.User)?.Text ?? string.Empty);

        // Encoding and generating are CPU work, so they run off the caller's thread.
        using var sequences = await Task.Run(() => _tokenizer.Encode(FormatPrompt(history)), cancellationToken).ConfigureAwait(false);
        using var generatorParams = new GeneratorParams(_model);
        // max_length counts the prompt too.
        generatorParams.SetSearchOption("max_length", sequences[0].Length + maxOutput);
        if (options?.Temperature is { } temperature)
        {
            generatorParams.SetSearchOption("do_sample", temperature > 0);
            generatorParams.SetSearchOption("temperature", temperature);
        }
        if (options?.TopP is { } topP)
            generatorParams.SetSearchOption("top_p", topP);
        if (options?.TopK is { } topK)
            generatorParams.SetSearchOption("top_k", topK);
        if (Signal(options, AiStreamSignals.RepetitionPenaltyKey) is IConvertible penalty)
            generatorParams.SetSearchOption("repetition_penalty", penalty.ToDouble(CultureInfo.InvariantCulture));

        using var generator = new Generator(_model, generatorParams);
        generator.AppendTokenSequences(sequences);
        using var stream = _tokenizer.CreateStream();

        var text = new StringBuilder();
        var emitted = 0;
        var generated = 0;
        var drifted = false;
        while (!generator.IsDone())
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Run(generator.GenerateNextToken, cancellationToken).ConfigureAwait(false);
            generated++;
            text.Append(stream.Decode(generator.GetNextTokens()[0]));

            // Text already streamed stays; a drift is cut from there on and ends the answer.
            var end = text.Length;
            if (language is not null)
            {
                var cut = LanguageDrift.FindCut(text.ToString(), language, emitted);
                if (cut >= 0)
                {
                    end = cut;
                    drifted = true;
                }
            }

            if (end > emitted)
            {
                yield return new ChatResponseUpdate(ChatRole.Assistant, text.ToString(emitted, end - emitted));
                emitted = end;
            }

            if (drifted)
                break;
        }

        // The model stopped by itself unless it used up every output token.
        var capHit = !drifted && generated >= maxOutput;
        var last = new ChatResponseUpdate
        {
            Role = ChatRole.Assistant,
            FinishReason = capHit ? ChatFinishReason.Length : ChatFinishReason.Stop,
        };
        if (capHit)
            last.AdditionalProperties = new() { [AiStreamSignals.CapHitKey] = true };
        yield return last;
    }

    /// <summary>Renders the turns with the chat template that comes with the model.</summary>
    private string FormatPrompt(IReadOnlyList<ChatMessage> history)
    {
        var turns = history.Select(m => new Dictionary<string, string> { ["role"] = m.Role.Value, ["content"] = m.Text });
        return _tokenizer.ApplyChatTemplate(null, JsonSerializer.Serialize(turns), null, true);
    }

    private static object? Signal(ChatOptions? options, string key) =>
        options?.AdditionalProperties is { } props && props.TryGetValue(key, out var value) ? value : null;

    public void Dispose()
    {
        _tokenizer.Dispose();
        _model.Dispose();
    }
}
