namespace GalneRen.Ai.Onnx;

/// <summary>The selectable-model seam: the ONNX provider resolves its model through this on each
/// prepare, so a configuration change (e.g. a new remote descriptor) can take effect without an app update.</summary>
public interface IAiModelConfigurationProvider
{
    /// <summary>The model the provider should run now. Should stay non-null and cheap — return the built-in
    /// <see cref="OnnxModelCatalog.BuiltIn"/> when there is nothing to resolve.</summary>
    OnnxModelInfo Current { get; }
}
