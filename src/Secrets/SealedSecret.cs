using System.Buffers.Text;

namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// One secret read as what is stored of it: the key drawn on, the nonce, the tag and the cipher, each what it is written as.
/// </summary>
internal sealed record SealedSecret
{
    /// <summary>The version a sealed secret is written in.</summary>
    public const string Version = "v1";

    /// <summary>What a sealed secret is joined of.</summary>
    public const char Separator = ':';

    /// <summary>The length of the nonce, in bytes.</summary>
    public const int NonceLength = 12;

    /// <summary>What every altered bit of the cipher is refused through, what AES-GCM calls the tag.</summary>
    public const int TagLength = 16;

    /// <summary>The key the cipher was drawn on, which a reader looks up to open it.</summary>
    public required string KeyId { get; init; }

    /// <summary>The twelve bytes of the nonce the secret was sealed with.</summary>
    public required byte[] Nonce { get; init; }

    /// <summary>The sixteen bytes every altered bit of the cipher is refused through.</summary>
    public required byte[] Tag { get; init; }

    /// <summary>What the secret was.</summary>
    public required byte[] Cipher { get; init; }

    /// <summary>
    /// The line one secret is stored of it as: the version, the key, the nonce, the tag and the cipher, each base64url.
    /// </summary>
    /// <remarks>
    /// The parts are joined with a colon, which is not among the base64url alphabet, so each part reads back unambiguously.
    /// </remarks>
    /// <returns>The one line.</returns>
    public override string ToString()
    {
        // Five parts joined with ':', as in "v1:<key id>:<nonce>:<tag>:<cipher>". Base64url is
        // written without padding, so the 12-byte nonce is 16 characters and the 16-byte tag is
        // 22.
        return string.Join(Separator,
            Version,
            KeyId,
            Base64Url.EncodeToString(Nonce),
            Base64Url.EncodeToString(Tag),
            Base64Url.EncodeToString(Cipher));
    }

    /// <summary>
    /// Reads a sealed secret back out of the line one was written of as.
    /// </summary>
    /// <param name="text">The line, or any other text there is.</param>
    /// <returns>The secret, or <see langword="null"/> when the text is not a sealed secret of this version at all.</returns>
    public static SealedSecret? Parse(string text)
    {
        // Text with more or fewer than four colons splits into a number of parts other than five,
        // and the pattern below refuses it.
        var parts = text.Split(Separator);
        // The first part must be exactly Version, and the key id must not be empty. The other
        // parts may still be empty here; the length checks below catch an empty nonce or tag.
        if (parts is not [Version, { Length: > 0 } keyId, var nonce, var tag, var cipher])
        {
            return null;
        }

        var decodedNonce = Decoded(nonce);
        // Any nonce that does not decode to exactly NonceLength bytes refuses the whole line, so
        // no other length ever reaches the cipher.
        if (decodedNonce is not { Length: NonceLength })
        {
            return null;
        }

        var decodedTag = Decoded(tag);
        if (decodedTag is not { Length: TagLength })
        {
            return null;
        }

        // The cipher's length is not checked, only that it decodes.
        var decodedCipher = Decoded(cipher);
        if (decodedCipher is null)
        {
            return null;
        }

        return new SealedSecret { KeyId = keyId, Nonce = decodedNonce, Tag = decodedTag, Cipher = decodedCipher };
    }

    /// <summary>
    /// base64url decoded, where a part that is not base64url refuses the whole line.
    /// </summary>
    /// <param name="base64Url">The part.</param>
    /// <returns>What it decodes to, or <see langword="null"/>.</returns>
    private static byte[]? Decoded(string base64Url)
    {
        if (!Base64Url.IsValid(base64Url.AsSpan()))
        {
            return null;
        }

        // Each 4 characters decode to at most 3 bytes, so a buffer of the character count is
        // always large enough. For example, 16 characters decode to 12 bytes. The slice keeps only
        // what was written.
        var bytes = new byte[base64Url.Length];
        return Base64Url.TryDecodeFromChars(base64Url.AsSpan(), bytes, out var length)
            ? bytes[..length]
            : null;
    }
}
