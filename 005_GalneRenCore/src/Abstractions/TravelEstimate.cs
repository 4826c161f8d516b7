/*
 * Pairs a whole-number minute count with a fractional kilometer distance, compared by value.
 */
namespace GalneRen.Core.Abstractions;

public sealed record TravelEstimate(int Minutes, double Kilometers);
