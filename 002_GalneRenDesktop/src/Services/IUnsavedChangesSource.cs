namespace GalneRen.Desktop.Services;

/// <summary>An editor surface that reports itself whether it holds unsaved work (<see cref="UnsavedChangesTracker"/>).</summary>
public interface IUnsavedChangesSource
{
    bool HasUnsavedChanges { get; }
}
