/*
 * Immutable record tying an installation to a user and organization between issue and expiry
 * times.
 */
using System;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

public sealed record UserAssertion(
    string       InstallationId,
    Guid         UserId,
    Guid         OrganizationId,
    DateTimeOffset IssuedAtUtc,
    DateTimeOffset ExpiresAtUtc,
    string       Nonce,
    string?      Audience = null);
