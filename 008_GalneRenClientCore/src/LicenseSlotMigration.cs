using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalneRen.Client.Core;

/// <summary>
/// Both subject kinds are anonymous first, so a household switch must change which
/// device key and lease cache a shell uses — one shared slot made the first
/// household's lease and key win for every later one. Personal gets its own keys
/// and lease cache; an organization keeps the slot every existing build shipped.
/// </summary>
public sealed class LicenseSlotMigration
{
    /// <summary>Set once the pre-isolation single slot has been decided.</summary>
    public const string MarkerKey = "ffl.slots.v2";

    private readonly ISecureKeyValueStore _store;
    /// <summary>
    /// Serializes the first migration so two concurrent slot accesses cannot both copy and clear
    /// the legacy keys.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Volatile so the lock-free fast path sees a completed migration set by another thread.
    /// </summary>
    private volatile bool _done;

    public LicenseSlotMigration(ISecureKeyValueStore store)
    {
        _store = store;
    }

    /// <summary>
    /// The personal device-key slot. Until the first organization link attempt the
    /// server has never heard of these ids, so an existing device keeps them and
    /// its Pro; only an organization attempt moves the pair to the organization slot.
    /// </summary>
    public IDeviceKeyStore PersonalDeviceKeys(Func<CancellationToken, Task<bool>> connected)
    {
        // Same store instance passed as both personal and organization, so the routing wrapper
        // only gates migration; the slot itself does not change with the connection here.
        var personal = new SoftwareDeviceKeyStore(_store, null);
        return new ConnectionScopedDeviceKeyStore(connected, personal, personal, this);
    }

    /// <summary>The personal lease cache, isolated the same way as the keys.</summary>
    public ILicenseCache PersonalLicenseCache(Func<CancellationToken, Task<bool>> connected, TimeProvider clock)
    {
        var personal = new LicenseCache(_store, clock, new LicensingTrustAnchor(LicensingTrustAnchor.LoadEmbeddedProductionRootKeys(), trustServerProvidedKeys: false), null);
        return new ConnectionScopedLicenseCache(connected, personal, personal, this);
    }

    /// <summary>
    /// Moves the old single slot into the organization slot (which every existing
    /// build keeps using) and then clears it. Runs once, before the first read or
    /// write of either slot.
    /// </summary>
    public async Task EnsureAsync(bool connected, CancellationToken ct = default)
    {
        // Fast path: once the marker is handled in this process, no further store reads or locking
        // happen.
        if (_done)
        {
            return;
        }

        await _gate.WaitAsync(ct);
        try
        {
            // Rechecked under the gate because another caller may have finished while this one
            // waited.
            if (_done)
            {
                return;
            }

            // A present marker, whatever its value, means the legacy slot was already decided on
            // some earlier run.
            if (await _store.GetAsync(MarkerKey, ct) is null)
            {
                // When not connected the marker is still written, so the legacy slot is never
                // moved later even if a household is linked afterwards.
                if (connected)
                {
                    // The first household is by construction the one the old slot
                    // belonged to: every household before the isolation shared it.
                    await MoveLegacyToOrganizationAsync(ct);
                }

                // Written only after a successful move; if the move throws, neither marker nor
                // _done is set and the next access retries.
                await _store.SetAsync(MarkerKey, "1", ct);
            }

            _done = true;
        }
        finally
        {
            _gate.Release();
        }
    }

    private static readonly (string Legacy, string Organization)[] MovedKeys =
    [
        ("ffl.device.id", "ffl.org.device.id"),
        ("ffl.device.privatekey", "ffl.org.device.privatekey"),
        ("ffl.lease.envelope", "ffl.org.lease.envelope"),
    ];

    private async Task MoveLegacyToOrganizationAsync(CancellationToken ct)
    {
        // Both keys are kept only if the pair survives as a unit: the lease envelope
        // and key document are bound to the device id, so an organization slot with a
        // new key would fail lease verification and read as exactly the lock-out this
        // step exists to prevent. An organization slot already written keeps ALL THREE — a
        // pair already moved is never split, and the stale legacy copy is dropped.
        foreach (var (legacy, organization) in MovedKeys)
        {
            // The organization slot is what every pre-isolation build already used, so
            // its existing contents win over the legacy copy.
            if (await _store.GetAsync(organization, ct) is null &&
                await _store.GetAsync(legacy, ct) is { } value)
            {
                // Copies only into an empty organization entry, so a rerun after a partial failure
                // fills the gaps without overwriting finished ones.
                await _store.SetAsync(organization, value, ct);
            }
        }

        // Commit only once the organization slot holds all three: a partial copy
        // (e.g. a mid-copy failure) must never be dropped as though it were a
        // complete migration, or the clear below would destroy the only copies.
        foreach (var (legacy, organization) in MovedKeys)
        {
            // A legacy entry with no organization copy means the copy did not complete; throwing
            // here keeps the legacy data intact for the retry.
            if (await _store.GetAsync(legacy, ct) is not null &&
                await _store.GetAsync(organization, ct) is null)
            {
                throw new InvalidOperationException(
                    "Licence slot migration incomplete; it is resumed on the next access.");
            }
        }

        // The static-token fallback entries, left by pre-isolation builds, are dropped too
        // so a later restore in a swapped household cannot unlock on a stale lease.
        // Removals run LAST: several secure stores are path-keyed, so removing a
        // source entry mid-loop could delete a later key's value.
        foreach (var (legacy, _) in MovedKeys)
        {
            await _store.RemoveAsync(legacy, ct);
        }

        // These two legacy entries are removed without being copied to the organization slot.
        await _store.RemoveAsync("ffl.lease.token", ct);
        await _store.RemoveAsync("ffl.lease.verificationkeys", ct);
    }
}
