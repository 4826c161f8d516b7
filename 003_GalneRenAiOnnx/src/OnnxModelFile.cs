namespace GalneRen.Ai.Onnx;

/// <summary>
/// File-level entry inside an <see cref="OnnxModelInfo"/> bundle, with its
/// expected size and SHA-256 hash.
/// </summary>
public sealed record OnnxModelFile(string RelativePath, long SizeBytes, string Sha256Hex);
