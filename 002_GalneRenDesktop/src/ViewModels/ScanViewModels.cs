using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Eine vom UI gewählte Scan-Datei: Name + Rohbytes. Der native Datei-Dialog
/// läuft im Fenster (StorageProvider); das ViewModel sieht nur dieses schlichte
/// Wert-Record — testbar und frei von UI-Typen.
/// </summary>
public sealed record ScanPickedFile(string Name, byte[] Data);

/// <summary>
/// Eine Zeile der Scan-Vorschauleiste: Datei mit optionaler Vorschau,
/// drehbar und mit frei editierbarer Beschriftung.
/// </summary>
public sealed partial class ScanPageRow : ObservableObject
{
    /// <summary>
    /// Arguments are stored unchecked; data may be null, unlike in ScanPickedFile. Preview can only
    /// be set by an object initializer.
    /// </summary>
    public ScanPageRow(string name, byte[]? data, string mimeType)
    {
        Name = name;
        Data = data;
        MimeType = mimeType;
    }

    /// <summary>
    /// Fixed after construction; only Rotation and Label notify the view of changes.
    /// </summary>
    public string Name { get; }
    public byte[]? Data { get; }
    public string MimeType { get; }

    /// <summary>Vorschaubild — kann null sein.</summary>
    public IImage? Preview { get; init; }

    /// <summary>Grad im Uhrzeigersinn.</summary>
    [ObservableProperty] private int _rotation;

    /// <summary>Beschriftung des Blatts. Leer = unbenannt.</summary>
    [ObservableProperty] private string _label = "";
}
