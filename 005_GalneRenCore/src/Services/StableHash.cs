/*
 * Hashes a string's UTF-8 bytes with 32-bit FNV-1a and clears the sign bit. The result is
 * non-negative and the same in every process.
 */
using System.Text;

namespace GalneRen.Core.Services;

public static class StableHash
{
    public static int Int32(string value)
    {
        ArgumentNullException.ThrowIfNull(value);

        const uint offset = 2166136261;
        const uint prime = 16777619;
        var hash = offset;
        foreach (var b in Encoding.UTF8.GetBytes(value))
        {
            hash ^= b;
            hash *= prime;
        }

        return (int)(hash & 0x7FFFFFFF);
    }
}
