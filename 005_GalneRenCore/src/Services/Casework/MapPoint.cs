/*
 * An immutable pair of double coordinates, compared by value.
 */
namespace GalneRen.Core.Services.Casework;

public readonly record struct MapPoint(double X, double Y);
