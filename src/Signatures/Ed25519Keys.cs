using System.Buffers.Text;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;

namespace Jalronor.Sdk.Security.Signatures;

/// <summary>
/// What an Ed25519 key is read as, wherever one has been written down.
/// </summary>
public static class Ed25519Keys
{
    /// <summary>A seed is 256 bits: the whole of what is secret about the key.</summary>
    public const int KeyBytes = 256 / 8;

    /// <summary>
    /// The key a signature is being made with, which has to be a seed.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The setting holds nothing at all, or something that is not the seed of an Ed25519 key.
    /// </exception>
    public static byte[] SeedOf(string? seed, string setting)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(setting);

        if (string.IsNullOrWhiteSpace(seed))
        {
            throw new InvalidOperationException($"'{setting}' holds no seed to sign with.");
        }

        // Standard base64 only. Surrounding whitespace goes to the decoder, which may skip it.
        if (!TryDecode(seed, out var material))
        {
            throw new InvalidOperationException(
                        $"'{setting}' has to be the seed of an Ed25519 key written in base64, and this one is not base64.");
        }

        // A 64-byte expanded private key, or a public key of another length, is refused, so only
        // the 32-byte seed form is taken.
        if (material.Length != KeyBytes)
        {
            throw new InvalidOperationException(
                $"'{setting}' has to be the seed of an Ed25519 key, which is {KeyBytes} bytes once decoded, and this " +
                $"one is {material.Length}.");
        }

        return material;
    }

    /// <summary>Whether a key is the seed of an Ed25519 key, written in base64.</summary>
    public static bool IsSeed(string? seed)
        => !string.IsNullOrWhiteSpace(seed) && TryDecode(seed, out var material) && material.Length == KeyBytes;

    /// <summary>
    /// The public key verification reads against, derived from the seed, written in base64.
    /// </summary>
    public static string PublicKeyOf(string seed, string setting)
        => Convert.ToBase64String(new Ed25519PrivateKeyParameters(SeedOf(seed, setting)).GeneratePublicKey().GetEncoded());

    /// <summary>What a public key is named by.</summary>
    /// <remarks>Null where the key is not a base64-written Ed25519 public key.</remarks>
    public static string? KeyIdOf(string? publicKey)
        => !string.IsNullOrWhiteSpace(publicKey)
            && TryDecode(publicKey, out var material) && material.Length == KeyBytes
                ? KeyIdOf(material)
                : null;

    internal static string KeyIdOf(ReadOnlySpan<byte> publicKey)
        => Base64Url.EncodeToString(SHA256.HashData(publicKey)[..16]);

    /// <summary>
    /// Decodes base64 into a buffer sized from an upper bound on the decoded length, then shrunk to fit.
    /// </summary>
    internal static bool TryDecode(string written, out byte[] bytes)
    {
        // Each 4 characters decode to at most 3 bytes, so the length is rounded up. For example,
        // 44 characters give a 33-byte buffer, and a 32-byte seed fits.
        var upper = new byte[((written.Length + 3) / 4) * 3];

        if (!Convert.TryFromBase64String(written, upper, out var length))
        {
            bytes = [];
            return false;
        }

        bytes = upper[..length];
        return true;
    }
}
