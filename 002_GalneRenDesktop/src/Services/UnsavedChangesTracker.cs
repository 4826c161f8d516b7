using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using GalneRen.Desktop.ViewModels;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Answers "does the backstage have unsaved work?" across the whole desktop process:
/// the single main window's current backstage content plus every separate editor
/// window. They share no view-model tree — <see cref="ShellViewModel"/> hosts one
/// content, while an editor window carries its editor directly as its DataContext —
/// so the walk over open windows is the only thing that reaches all dirty work.
/// </summary>
public sealed class UnsavedChangesTracker
{
    private readonly Func<IEnumerable<object?>> _openContexts;

    public UnsavedChangesTracker()
        : this(OpenContexts)
    {
    }

    public UnsavedChangesTracker(Func<IEnumerable<object?>> openContexts)
    {
        _openContexts = openContexts;
    }

    /// <summary>True when at least one open editor surface holds unsaved changes.</summary>
    public bool HasUnsavedChanges() => _openContexts().Any(IsUnsaved);

    /// <summary>
    /// Tolerant unsaved check over an arbitrary context: sources that explicitly
    /// report (<see cref="IUnsavedChangesSource"/>) win; else any open
    /// <see cref="IEditorDialog"/> counts as unsaved; everything else counts as clean.
    /// </summary>
    public static bool IsUnsaved(object? context) => context switch
    {
        IUnsavedChangesSource source => source.HasUnsavedChanges,
        IEditorDialog => true,
        _ => false,
    };

    /// <summary>
    /// Every open editor surface: the DataContexts of separate windows, then the
    /// main window's current backstage content.
    /// </summary>
    private static IEnumerable<object?> OpenContexts()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return Array.Empty<object?>();
        }

        var contexts = desktop.Windows
            .Where(w => !ReferenceEquals(w, desktop.MainWindow))
            .Select(w => w.DataContext)
            .ToList();

        if (desktop.MainWindow?.DataContext is ShellViewModel shell)
        {
            contexts.Add(shell.CurrentContent);
        }

        return contexts;
    }
}
