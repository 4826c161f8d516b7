namespace GalneRen.Core.Abstractions.Export;

/// <summary>Whether text recognition is available on this device.</summary>
public interface ITextRecognitionAvailability
{
    bool IsAvailable { get; }
}
