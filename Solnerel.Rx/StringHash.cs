/*
 * Computes a 32-bit FNV-1a hash of a string, one UTF-16 unit at a time, giving the same value in
 * every run; null hashes to 0.
 */
using Solnerel.Rx;

/// <summary>
/// Deterministic 32-bit FNV-1a hash
/// </summary>
sealed class StringHash
{
    // https://en.wikipedia.org/wiki/Fowler%E2%80%93Noll%E2%80%93Vo_hash_function
    const uint FNV1a_prime      = 16777619; // 0x01000193
    const uint FNV1a_offsetBias = 2166136261; // 0x811C9DC5

    internal static uint ComputeStringHash(string? s)
    {
        // Null input skips the loop and returns 0.
        uint hash = 0;

        if (s is not null)
        {
            // An empty string returns the offset basis, 2166136261, unchanged.
            hash = FNV1a_offsetBias;

            for (int i = 0; i < s.Length; i++)
            {
                // Each char is XORed in as a full 16-bit unit, not as bytes, and the uint product
                // keeps only 32 bits.
                hash = (s[i] ^ hash) * FNV1a_prime;
            }
        }

        return hash;
    }
} // class StringHash
