using GalneRen.Ai.Onnx;
using GalneRen.Core.Services.Ai;

namespace GalneRen.Tests.Ai;

public sealed class LocalModelTests
{
    private const string LongQuestion =
        "Die Familie lebt seit zwei Jahren in der Stadt und hat drei Kinder. Der älteste Sohn geht in die siebte Klasse. "
        + "Die Mutter arbeitet in Teilzeit, der Vater sucht eine neue Stelle. Was sollte beim nächsten Hausbesuch besprochen werden?";

    /// <summary>Files that pass the download checks but hold no model the runtime can load.</summary>
    private static async Task<(string Root, OnnxModelInfo Info)> VerifiedButBrokenModel()
    {
        var root = ModelFiles.TempRoot();
        var config = "{\"model\":{\"type\":\"none\"}}"u8.ToArray();
        var info = ModelFiles.Model("r1", ("genai_config.json", config));
        var files = new ModelFiles().Serve("genai_config.json", config);
        await new ModelDownloadManager(root, new HttpMessageInvoker(files), _ => long.MaxValue)
            .DownloadAsync(info, null, CancellationToken.None);
        return (root, info);
    }

    [Fact]
    public void ModelNotOnDisk_NeedsDownload_AndIsNoTextGenerator()
    {
        var info = ModelFiles.Model("r1", ("genai_config.json", [1, 2, 3]));
        var model = new OnnxGenAiModel(ModelFiles.TempRoot(), info);

        Assert.True(model.RequiresDownload);
        Assert.Equal(3, model.DownloadSizeBytes);
        Assert.Equal(AiModelStatus.NotPrepared, model.State.Status);
        Assert.False(new LocalTextGenerator(model).IsAvailable);
    }

    [Fact]
    public async Task ModelThatCannotLoad_HandsOutNoClient_AndReportsFailed()
    {
        var (root, info) = await VerifiedButBrokenModel();
        var model = new OnnxGenAiModel(root, info);
        var seen = new List<AiModelStatus>();
        model.StateChanged += s => seen.Add(s.Status);
        Assert.False(model.RequiresDownload);

        var client = await model.EnsureReadyAsync();

        Assert.Null(client);
        Assert.Equal([AiModelStatus.Preparing, AiModelStatus.Failed], seen);
        Assert.False(string.IsNullOrEmpty(model.State.Message));
    }

    [Fact]
    public async Task Chat_OverModelThatCannotLoad_ThrowsWithTheReason()
    {
        var (root, info) = await VerifiedButBrokenModel();
        var chat = new LocalAiChat(new OnnxGenAiModel(root, info));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(async () =>
        {
            await foreach (var _ in chat.StreamReplyAsync([new AiChatTurn(AiChatRole.User, "Hallo")])) { }
        });

        Assert.Equal(chat.State.Message, error.Message);
        Assert.Equal(AiModelStatus.Failed, chat.State.Status);
    }

    [Fact]
    public async Task DeleteLocal_RemovesTheModel_SoItNeedsDownloadAgain()
    {
        var (root, info) = await VerifiedButBrokenModel();
        var model = new OnnxGenAiModel(root, info);
        Assert.True(model.CanDeleteLocal);

        await model.DeleteLocalAsync();

        Assert.True(model.RequiresDownload);
        Assert.False(model.CanDeleteLocal);
        Assert.Equal(0, model.LocalSizeBytes);
    }

    [Fact]
    public async Task Chat_StreamsTheModelsAnswerToTheLastUserTurn()
    {
        var chat = new LocalAiChat(new HeuristicAiModel());
        var pieces = new List<string>();

        await foreach (var piece in chat.StreamReplyAsync(
            [new AiChatTurn(AiChatRole.Assistant, "Willkommen"), new AiChatTurn(AiChatRole.User, LongQuestion)]))
            pieces.Add(piece);

        Assert.True(pieces.Count > 1);
        Assert.Contains("• Die Familie lebt seit zwei Jahren in der Stadt und hat drei Kinder\n", string.Concat(pieces));
    }

    [Fact]
    public async Task Generator_ReturnsTheCompletedAnswerCleanedUp()
    {
        var generator = new LocalTextGenerator(new HeuristicAiModel());
        Assert.True(generator.IsAvailable);

        var text = await generator.GenerateAsync("Fasse zusammen.", LongQuestion);

        Assert.Contains("• Der älteste Sohn geht in die siebte Klasse", text);
        Assert.Equal(text.TrimEnd(), text);
    }
}
