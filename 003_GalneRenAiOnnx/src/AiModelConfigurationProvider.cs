/*
 * Holds the active ONNX model description and swaps it through volatile reads and writes; any
 * model that is null or fails validation is replaced by the built-in catalog entry, including
 * descriptors parsed from JSON.
 */
using Microsoft.ML.OnnxRuntimeGenAI;

namespace GalneRen.Ai.Onnx;

/// <summary>
/// Reads the active model per call. Update is atomic (single reference write).
/// </summary>
public sealed class AiModelConfigurationProvider : IAiModelConfigurationProvider
{
    private OnnxModelInfo _current;

    public AiModelConfigurationProvider(OnnxModelInfo? initial = null)
    {
        _current = Validated(initial) ?? OnnxModelCatalog.BuiltIn;
    }

    public OnnxModelInfo Current => Volatile.Read(ref _current);

    public void Update(OnnxModelInfo model) =>
        Volatile.Write(ref _current, Validated(model) ?? OnnxModelCatalog.BuiltIn);

    public void UpdateFromDescriptorJson(string descriptorJson) =>
        Update(OnnxModelCatalog.FromJson(descriptorJson));

    /// <summary>
    /// A null result from Validate means no error, so the model passes; otherwise null is returned
    /// and callers fall back.
    /// </summary>
    private static OnnxModelInfo? Validated(OnnxModelInfo? model) =>
        model is not null && AiModelValidation.Validate(model) is null ? model : null;
}
