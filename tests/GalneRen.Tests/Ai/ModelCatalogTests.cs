using GalneRen.Ai.Onnx;

namespace GalneRen.Tests.Ai;

public sealed class ModelCatalogTests
{
    private const string Sha = "1fbac4b7498d15207a1bd9857c0ed9e7f9428a5a91d7943899b1b0e4690bec2e";

    private static string Entry(string id, string baseUrl = ModelFiles.BaseUrl, string path = "model.onnx", string sha = Sha) =>
        $$$"""{"id":"{{{id}}}","displayName":"{{{id}}}","baseUrl":"{{{baseUrl}}}","revision":"r1","files":[{"relativePath":"{{{path}}}","sizeBytes":10,"sha256Hex":"{{{sha}}}"}]}""";

    [Fact]
    public void PinnedModels_PassValidationWithFullIntegrityData()
    {
        foreach (var model in new[] { OnnxModelCatalog.BuiltIn, OnnxModelCatalog.Phi35MiniCpuInt4 })
        {
            Assert.Null(AiModelValidation.Validate(model));
            Assert.True(model.HasIntegrityMetadata);
        }
    }

    [Fact]
    public void Descriptor_PlatformEntryWins_OtherPlatformsUseTheRoot()
    {
        var json = Entry("root-model").TrimEnd('}') + ",\"platformModels\":{\"linux\":" + Entry("linux-model") + "}}";

        Assert.Equal("linux-model", OnnxModelCatalog.FromJson(json, "linux")!.Id);
        Assert.Equal("root-model", OnnxModelCatalog.FromJson(json, "windows")!.Id);
    }

    [Fact]
    public void Descriptor_WithPlaceholderChecksum_IsRefused() =>
        Assert.Null(OnnxModelCatalog.FromJson(Entry("m", sha: "<sha256>"), null));

    [Fact]
    public void Descriptor_FromUnlistedHost_IsRefused() =>
        Assert.Null(OnnxModelCatalog.FromJson(Entry("m", baseUrl: "https://models.example.org/m/"), null));

    [Fact]
    public void Descriptor_WithPathLeavingTheModelFolder_IsRefused() =>
        Assert.Null(OnnxModelCatalog.FromJson(Entry("m", path: "../model.onnx"), null));

    [Fact]
    public void Descriptor_WithIdThatIsNoFolderName_IsRefused() =>
        Assert.Null(OnnxModelCatalog.FromJson(Entry(".."), null));

    [Fact]
    public void ConfigurationProvider_TakesValidDescriptor_FallsBackToBuiltInOtherwise()
    {
        var provider = new AiModelConfigurationProvider(OnnxModelCatalog.FromJson("not json"));
        Assert.Same(OnnxModelCatalog.BuiltIn, provider.Current);

        provider.UpdateFromDescriptorJson(Entry("remote-model"));
        Assert.Equal("remote-model", provider.Current.Id);

        // A bad update does not keep the previous remote model.
        provider.UpdateFromDescriptorJson(Entry("m", sha: ""));
        Assert.Same(OnnxModelCatalog.BuiltIn, provider.Current);
    }
}
