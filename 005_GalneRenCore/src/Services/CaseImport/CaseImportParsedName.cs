/*
 * Carries one name as display, given and family parts, plus a gender.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Positional record, so instances with equal fields compare equal.
/// </summary>
public sealed record CaseImportParsedName(
    string DisplayName,
    string GivenName,
    string FamilyName,
    PersonGender Gender);
