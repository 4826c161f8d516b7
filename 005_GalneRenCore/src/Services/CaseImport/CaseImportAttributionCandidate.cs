/*
 * Immutable record pairing name and role string arrays with a child flag.
 */
namespace GalneRen.Core.Services.CaseImport;

internal sealed record CaseImportAttributionCandidate(
	IReadOnlyList<string[]> Names,
	IReadOnlyList<string[]> Roles,
	bool IsChild);
