namespace GalneRen.Core.Abstractions;

/// <summary>
/// Platform image source for sketch PNGs on disk.
/// </summary>
public interface ISketchImageReader
{
    /// <summary>Raw PNG bytes of a sketch file.</summary>
    byte[] ReadPng(string fileName);
}
