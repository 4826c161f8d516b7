/*
 * Loads PEM public keys into ECDsa instances keyed by key id, then passes that key set to
 * LeaseTokenCodec, which verifies tokens and produces the lease.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using FF = GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

public sealed class LeaseVerifier
{
    private readonly Dictionary<string, ECDsa> _keys;

    public LeaseVerifier(IEnumerable<FF.VerificationKey> keys)
    {
        _keys = new Dictionary<string, ECDsa>(StringComparer.Ordinal);
        foreach (var k in keys)
        {
            var ec = ECDsa.Create();
            ec.ImportFromPem(k.PublicKeyPem.AsSpan());
            // A repeated Kid replaces the earlier key, and lookups compare ids case-sensitively.
            _keys[k.Kid] = ec;
        }
    }

    public bool TryVerify(string token, out FF.LicenseLease lease)
        => LeaseTokenCodec.TryVerify(token, _keys, out lease);
}
