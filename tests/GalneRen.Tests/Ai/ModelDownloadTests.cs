using GalneRen.Ai.Onnx;

namespace GalneRen.Tests.Ai;

public sealed class ModelDownloadTests
{
    private static readonly byte[] Config = "{\"model\":{}}"u8.ToArray();
    private static readonly byte[] Weights = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

    private static ModelDownloadManager Manager(string root, ModelFiles files, long freeSpace = long.MaxValue) =>
        new(root, new HttpMessageInvoker(files), _ => freeSpace);

    [Fact]
    public async Task Resume_KeepsVerifiedFile_RefetchesCorruptOne_AndMarksTheSetComplete()
    {
        var root = ModelFiles.TempRoot();
        var model = ModelFiles.Model("r1", ("genai_config.json", Config), ("model.onnx.data", Weights));
        var files = new ModelFiles().Serve("genai_config.json", Config).Serve("model.onnx.data", Weights);
        var manager = Manager(root, files);
        var dir = manager.ModelDirectory(model);
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "genai_config.json"), Config);
        // Same size, other bytes: only the hash can tell.
        File.WriteAllBytes(Path.Combine(dir, "model.onnx.data"), new byte[Weights.Length]);
        File.WriteAllBytes(Path.Combine(dir, "model.onnx.data.0123.part"), [1, 2, 3]);
        Assert.False(manager.IsComplete(model));

        await manager.DownloadAsync(model, null, CancellationToken.None);

        Assert.Equal(["model.onnx.data"], files.Requested);
        Assert.Equal(Weights, File.ReadAllBytes(Path.Combine(dir, "model.onnx.data")));
        Assert.Empty(Directory.GetFiles(dir, "*.part"));
        Assert.True(manager.IsComplete(model));
    }

    [Fact]
    public async Task Verify_RefusesServedFileWhoseHashDiffers()
    {
        var root = ModelFiles.TempRoot();
        var model = ModelFiles.Model("r1", ("model.onnx.data", Weights));
        var tampered = Weights.ToArray();
        tampered[42] ^= 0xFF;
        var manager = Manager(root, new ModelFiles().Serve("model.onnx.data", tampered));

        await Assert.ThrowsAsync<ModelIntegrityException>(() => manager.DownloadAsync(model, null, CancellationToken.None));

        var dir = manager.ModelDirectory(model);
        Assert.Empty(Directory.GetFiles(dir));
        Assert.False(manager.IsComplete(model));
    }

    [Fact]
    public async Task Verify_RefusesResponseLongerThanDeclared()
    {
        var model = ModelFiles.Model("r1", ("model.onnx.data", Weights));
        var manager = Manager(ModelFiles.TempRoot(), new ModelFiles().Serve("model.onnx.data", [.. Weights, 0]));

        await Assert.ThrowsAsync<ModelIntegrityException>(() => manager.DownloadAsync(model, null, CancellationToken.None));
        Assert.False(manager.IsComplete(model));
    }

    [Fact]
    public async Task ChangedRevision_MakesTheVerifiedSetIncomplete()
    {
        var root = ModelFiles.TempRoot();
        var manager = Manager(root, new ModelFiles().Serve("genai_config.json", Config));
        await manager.DownloadAsync(ModelFiles.Model("r1", ("genai_config.json", Config)), null, CancellationToken.None);

        Assert.True(manager.IsComplete(ModelFiles.Model("r1", ("genai_config.json", Config))));
        Assert.False(manager.IsComplete(ModelFiles.Model("r2", ("genai_config.json", Config))));
    }

    [Fact]
    public async Task RedirectToAnotherHost_IsRefused()
    {
        var model = ModelFiles.Model("r1", ("genai_config.json", Config));
        var files = new ModelFiles().Redirect("genai_config.json", "https://files.example.org/genai_config.json");
        var manager = Manager(ModelFiles.TempRoot(), files);

        await Assert.ThrowsAsync<ModelIntegrityException>(() => manager.DownloadAsync(model, null, CancellationToken.None));
        Assert.Equal(["genai_config.json"], files.Requested);
    }

    [Fact]
    public async Task TooLittleFreeSpace_StopsBeforeAnyRequest()
    {
        var model = ModelFiles.Model("r1", ("model.onnx.data", Weights));
        var files = new ModelFiles().Serve("model.onnx.data", Weights);
        var manager = Manager(ModelFiles.TempRoot(), files, freeSpace: 1L << 30);

        await Assert.ThrowsAsync<ModelStorageException>(() => manager.DownloadAsync(model, null, CancellationToken.None));
        Assert.Empty(files.Requested);
    }
}
