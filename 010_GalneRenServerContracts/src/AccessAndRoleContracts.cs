/*
 * Shared access problem codes, role enums, and a single-sign-on hint parameter name with its
 * expected value.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

public static class AccessProblemCodes
{
    public const string WriteForbidden = "access.write_forbidden";
    public const string OwnerRequired = "access.owner_required";
    public const string EInvoiceForbidden = "access.einvoice_forbidden";
}

/// <summary>
/// The values are powers of two, so roles combine: OrganizationAdmin|SystemAdmin is 5, and None
/// means no role.
/// </summary>
[Flags]
public enum SystemRole
{
    None = 0,
    OrganizationAdmin = 1,
    SecurityAdmin = 2,
    SystemAdmin = 4,
}

public enum TeamRole { Practitioner, TeamLead }

public static class SsoSignInHint
{
    public const string Parameter = "ff_sso";
    public const string Value = "1";
}
