/*
 * Immutable reply whose only content is a single Boolean flag named Current.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneRecoveryVerifyResponse(bool Current);
