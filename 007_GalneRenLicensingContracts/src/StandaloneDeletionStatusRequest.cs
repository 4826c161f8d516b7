/*
 * Immutable request that carries one reference string for a deletion-status lookup.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneDeletionStatusRequest(string Reference);
