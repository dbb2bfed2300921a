using System.Security.Cryptography;
using System.Text;

namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// AES-GCM under a key ring, with a random nonce per value and the data the value belongs to bound in as
/// authenticated data, so a value copied from one place cannot be opened in another.
/// </summary>
public sealed class AesGcmSecretCipher : ISecretCipher
{
    private const int NonceByteLength = 12;

    private const int TagByteLength = 16;

    private readonly SecretKeyRing _keys;

    public AesGcmSecretCipher(SecretKeyRing keys)
    {
        ArgumentNullException.ThrowIfNull(keys);

        _keys = keys;
    }

    public string Protect(string value, string authenticatedData)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        ArgumentException.ThrowIfNullOrWhiteSpace(authenticatedData);

        var plaintext = Encoding.UTF8.GetBytes(value);

        // A fresh random 96-bit nonce for each value. It is stored alongside the value, so the
        // same key is never used twice with the same nonce.
        var nonce = RandomNumberGenerator.GetBytes(NonceByteLength);
        var tag = new byte[TagByteLength];
        // GCM is a stream mode, so the ciphertext is the same length as the plaintext, and the
        // 16-byte tag carries the integrity check.
        var cipher = new byte[plaintext.Length];

        using var machinery = new AesGcm(_keys.ActiveMaterial, TagByteLength);

        // The associated data is not stored with the value. The same string has to be given to
        // Unprotect, or decryption fails.
        machinery.Encrypt(nonce, plaintext, cipher, tag, Encoding.UTF8.GetBytes(authenticatedData));

        // The key id is stored with the value so it can be opened after a rotation, as long as the
        // ring still holds that key.
        return new SealedSecret { KeyId = _keys.ActiveKeyId, Nonce = nonce, Tag = tag, Cipher = cipher }.ToString();
    }

    public string Unprotect(string sealedSecret, string authenticatedData)
    {
        ArgumentNullException.ThrowIfNull(sealedSecret);
        ArgumentException.ThrowIfNullOrWhiteSpace(authenticatedData);

        var unsealed = SealedSecret.Parse(sealedSecret)
            ?? throw SecretCipherException.OfAFormatThatIsNotRead();

        // A key this process does not hold is told apart from a secret that fails authentication.
        if (_keys.MaterialOf(unsealed.KeyId) is not { } material)
        {
            throw SecretCipherException.OfAKeyThisProcessDoesNotHold(unsealed.KeyId, _keys.KeysSetting);
        }

        var plaintext = new byte[unsealed.Cipher.Length];

        // The tag length has to match the length used when the value was sealed, or AesGcm rejects
        // the tag.
        using var machinery = new AesGcm(material, TagByteLength);

        try
        {
            machinery.Decrypt(
                unsealed.Nonce, unsealed.Cipher, unsealed.Tag, plaintext, Encoding.UTF8.GetBytes(authenticatedData));
        }
        catch (CryptographicException)
        {
            // A wrong associated-data string, a tampered value or a wrong key all fail here alike.
            // GCM cannot tell these apart.
            throw SecretCipherException.OfASecretThatDidNotOpen(unsealed.KeyId);
        }

        return Encoding.UTF8.GetString(plaintext);
    }
}
