/*
 * Sketch paper backgrounds: Blank (0, default), Lined, LinedNarrow or Grid.
 */
namespace GalneRen.Core.Domain;

public enum SketchPaper
{
    Blank = 0,
    Lined = 1,
    LinedNarrow = 2,
    Grid = 3
}
