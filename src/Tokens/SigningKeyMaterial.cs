using System.Buffers.Text;
using System.Security.Cryptography;

namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
///     Decodes the signing secret in <see cref="TokenOptions.SigningKey"/> and identifies it.
/// </summary>
/// <remarks>
///     A key is named by a hash of its signing bytes rather than by a position in configuration.
/// </remarks>
internal static class SigningKeyMaterial
{
    /// <summary>
    ///     Reduces a configured key to its signing bytes.
    /// </summary>
    /// <param name="key">The configured key, encoded in base-64.</param>
    /// <param name="bytes">The signing bytes, if the key could be decoded.</param>
    /// <returns><see langword="true"/> when the key could be decoded; otherwise <see langword="false"/>.</returns>
    public static bool TryDecode(string key, out byte[] bytes)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            bytes = [];
            return false;
        }

        // Decode into a buffer large enough for any key of this length, then trim it to the bytes written.
        var buffer = new byte[((key.Length + 3) / 4) * 3];
        if (!Convert.TryFromBase64String(key, buffer, out var written))
        {
            bytes = [];
            return false;
        }

        bytes = buffer[..written];
        return true;
    }

    /// <summary>
    ///     Names signing bytes deterministically.
    /// </summary>
    /// <param name="bytes">The signing bytes.</param>
    /// <returns>The identifier a token names its key by.</returns>
    public static string IdentifierOf(byte[] bytes)
        => Base64Url.EncodeToString(SHA256.HashData(bytes)[..16]);
}
