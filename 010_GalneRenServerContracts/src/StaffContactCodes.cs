/*
 * Problem codes for contact-card self-service and staff substitutions, plus origin labels for
 * substitutions.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

public static class StaffContactProblemCodes
{
    /// <summary>
    /// Unlike the dotted codes elsewhere, these use underscores only, so a client that splits codes
    /// on '.' finds no area prefix.
    /// </summary>
    public const string SelfServiceDisabled = "contact_card_self_service_disabled";
    public const string Conflict = "contact_card_conflict";
    public const string InvalidTarget = "substitution_invalid_target";
    public const string SelfTarget = "substitution_self_target";
    public const string InvalidInterval = "substitution_invalid_interval";
    public const string Overlapping = "substitution_overlapping";
    public const string NotFound = "substitution_not_found";
}

public static class StaffSubstitutionOrigins
{
    public const string Directory = "Directory";
    public const string CaseDelegation = "CaseDelegation";
}
