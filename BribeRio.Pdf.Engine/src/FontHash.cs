/*
 * Computes a 64-bit FNV-1a hash in steps: start from Seed, pass data to Add, and feed each result
 * back into the next call.
 */
using System.Buffers.Binary;

namespace BribeRio.Pdf.Engine;

/// <summary>Deterministic FNV-1a hashing.</summary>
internal static class FontHash
{
    internal const ulong Seed = 14695981039346656037UL;

    internal static ulong Add(ulong hash, ReadOnlySpan<byte> data)
    {
        foreach (byte value in data) hash = unchecked((hash ^ value) * 1099511628211UL);
        return hash;
    }

    internal static ulong Add(ulong hash, ulong value)
    {
        Span<byte> bytes = stackalloc byte[sizeof(ulong)];
        // Little-endian encoding gives the same hash on every machine.
        BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
        return Add(hash, bytes);
    }
}
