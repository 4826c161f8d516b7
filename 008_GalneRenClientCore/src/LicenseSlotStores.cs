/*
 * Two decorators send each device-key or lease-cache call to a personal or organization backing
 * instance, picked per call by awaiting the connection delegate. Before picking, each runs the
 * shared migration's EnsureAsync with that same result, so the legacy single slot is settled
 * before either slot is read or written. Nothing is cached between calls, so a change in
 * connection takes effect on the next call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// Routes device-key access to the personal or organization slot by the live connection —
/// personal stays signed in across the switch, so the identity provider cannot decide it.
/// </summary>
public sealed class ConnectionScopedDeviceKeyStore : IDeviceKeyStore
{
    /// <summary>
    /// Awaited on every call rather than once at construction, so a switch between personal and
    /// organization is picked up at once.
    /// </summary>
    private readonly Func<CancellationToken, Task<bool>> _connected;
    private readonly IDeviceKeyStore _personal;
    private readonly IDeviceKeyStore _organization;
    /// <summary>
    /// Shared with the other decorator; after its first run EnsureAsync returns early.
    /// </summary>
    private readonly LicenseSlotMigration _migration;

    public ConnectionScopedDeviceKeyStore(
        Func<CancellationToken, Task<bool>> connected,
        IDeviceKeyStore personal,
        IDeviceKeyStore organization,
        LicenseSlotMigration migration)
    {
        _connected = connected;
        _personal = personal;
        _organization = organization;
        _migration = migration;
    }

    private async Task<IDeviceKeyStore> CurrentAsync(CancellationToken ct)
    {
        var isConnected = await _connected(ct);
        // Needs the connection result: when connected and no marker is stored yet, the legacy
        // entries are moved into the organization slot first. If that copy is incomplete,
        // EnsureAsync throws and the call fails without reaching either store; the next call tries
        // the migration again.
        await _migration.EnsureAsync(isConnected, ct);
        return isConnected ? _organization : _personal;
    }

    /// <inheritdoc />
    public async Task<DeviceKeyInfo> GetOrCreateAsync(CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).GetOrCreateAsync(ct);

    /// <inheritdoc />
    public async Task<string> SignAsync(string data, CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).SignAsync(data, ct);

    /// <inheritdoc />
    public async Task<DeviceKeyInfo> RecreateAsync(CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).RecreateAsync(ct);

    /// <inheritdoc />
    public async Task ForgetAsync(CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).ForgetAsync(ct);
}

/// <summary>Lease-cache counterpart of <see cref="ConnectionScopedDeviceKeyStore"/>.</summary>
public sealed class ConnectionScopedLicenseCache : ILicenseCache
{
    private readonly Func<CancellationToken, Task<bool>> _connected;
    private readonly ILicenseCache _personal;
    private readonly ILicenseCache _organization;
    private readonly LicenseSlotMigration _migration;

    public ConnectionScopedLicenseCache(
        Func<CancellationToken, Task<bool>> connected,
        ILicenseCache personal,
        ILicenseCache organization,
        LicenseSlotMigration migration)
    {
        _connected = connected;
        _personal = personal;
        _organization = organization;
        _migration = migration;
    }

    private async Task<ILicenseCache> CurrentAsync(CancellationToken ct)
    {
        var isConnected = await _connected(ct);
        await _migration.EnsureAsync(isConnected, ct);
        // Uses the same selection and migration order as the device-key decorator, so under a
        // given connection state the lease and the device key come from the same slot.
        return isConnected ? _organization : _personal;
    }

    /// <inheritdoc />
    public async Task<CachedLease?> LoadAsync(CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).LoadAsync(ct);

    /// <inheritdoc />
    public async Task SaveAsync(
        string leaseToken,
        IReadOnlyList<VerificationKey> verificationKeys,
        CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).SaveAsync(leaseToken, verificationKeys, ct);

    /// <inheritdoc />
    public async Task ClearAsync(CancellationToken ct = default) =>
        await (await CurrentAsync(ct)).ClearAsync(ct);
}
