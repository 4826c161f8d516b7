using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// A license that participates in the unified active-license model: its source kind and, where
/// it belongs to one, its organization.
/// </summary>
public sealed record ActiveLicenseInput(LicenseSourceKind Kind, Guid? OrganizationId = null);
