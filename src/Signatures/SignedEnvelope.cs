using System.Buffers.Text;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Jalronor.Sdk.Security.Signatures;

/// <summary>
/// Ed25519 over a signed envelope: <c>base64url(header).base64url(body).base64url(signature)</c>, with the signature
/// over the first two segments exactly as they are written.
/// </summary>
public static class SignedEnvelope
{
    public const string Algorithm = "EdDSA";

    /// <summary>
    /// Ed25519's own size: the whole of a RFC 8032 signature.
    /// </summary>
    private const int SignatureBytes = 512 / 8;

    /// <summary>
    /// The token, signed with the seed and naming the key it was signed with, so a verifier that holds more than one
    /// key can tell which of them to verify with.
    /// </summary>
    public static string Sign(ReadOnlySpan<byte> payload, string privateKey)
    {
        if (!Ed25519Keys.IsSeed(privateKey))
        {
            // A base64 seed that is not 32 bytes is refused before any key is built, so a wrong
            // length fails with the parameter named.
            throw new ArgumentException(
                $"The key a token is sealed with has to be the seed of an Ed25519 key, {Ed25519Keys.KeyBytes} bytes " +
                "written in base64, and this one is not.",
                nameof(privateKey));
        }

        var key = new Ed25519PrivateKeyParameters(Convert.FromBase64String(privateKey));

        // The key identifier is what lets a verifier that holds more than one key tell which of them made this token.
        var header = $"{{\"alg\":\"{Algorithm}\",\"kid\":\"{
            Ed25519Keys.KeyIdOf(key.GeneratePublicKey().GetEncoded())}\"}}";

        var signingInput =
            $"{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(header))}.{Base64Url.EncodeToString(payload)}";

        // Both segments are base64url, so they are pure ASCII and these bytes match what TryOpen
        // rebuilds from the token text.
        var signed = Encoding.ASCII.GetBytes(signingInput);

        var signer = new Ed25519Signer();
        signer.Init(true, key);
        signer.BlockUpdate(signed, 0, signed.Length);

        return signingInput + "." + Base64Url.EncodeToString(signer.GenerateSignature());
    }

    /// <summary>
    /// Verifies a token against the public keys given, in base64, with the key the token's header names, and hands
    /// back its payload when the signature holds.
    /// </summary>
    public static bool TryOpen(
        string token, IReadOnlyCollection<string> publicKeys, out byte[] payload)
    {
        ArgumentNullException.ThrowIfNull(publicKeys);

        payload = [];

        if (string.IsNullOrEmpty(token)
            || token.Split('.') is not [var encodedHeader, var encodedPayload, var encodedSignature])
        {
            return false;
        }

        if (!TryDecode(encodedHeader, out var header)
            || !TryDecode(encodedPayload, out var body)
            || !TryDecode(encodedSignature, out var raw)
            || raw.Length != SignatureBytes)
        {
            return false;
        }

        // Only the key the header names is tried. A kid matching no given key fails even if
        // another key would verify the signature.
        if (KeyIdNamedBy(header) is not { } keyIdentifier || KeyNamed(keyIdentifier, publicKeys) is not { } key)
        {
            return false;
        }

        // The signature is over the two segments as they are written, not as they decode to.
        var signingInput = Encoding.ASCII.GetBytes(encodedHeader + "." + encodedPayload);

        var verifier = new Ed25519Signer();
        verifier.Init(false, key);
        verifier.BlockUpdate(signingInput, 0, signingInput.Length);

        if (!verifier.VerifySignature(raw))
        {
            return false;
        }

        payload = body;
        return true;
    }

    /// <summary>
    /// The key a token's own header names it signed with, where that header is a JSON object naming this algorithm.
    /// </summary>
    private static string? KeyIdNamedBy(byte[] header)
    {
        try
        {
            // A header that is not valid JSON throws JsonException here, which is turned into a
            // refusal.
            using var document = JsonDocument.Parse(header);

            var root = document.RootElement;

            // "alg" has to be EdDSA and written as a string. A header with a matching kid but
            // another alg is still refused.
            return root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("alg", out var algorithm)
                && algorithm.ValueKind == JsonValueKind.String
                && string.Equals(algorithm.GetString(), Algorithm, StringComparison.Ordinal)
                && root.TryGetProperty("kid", out var keyIdentifier)
                && keyIdentifier.ValueKind == JsonValueKind.String
                    ? keyIdentifier.GetString()
                    : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static Ed25519PublicKeyParameters? KeyNamed(string keyId, IReadOnlyCollection<string> publicKeys)
    {
        foreach (var written in publicKeys)
        {
            // KeyIdOf returns null for a key that is not a 32-byte base64 key, so a malformed
            // entry never matches and is skipped.
            if (!string.Equals(Ed25519Keys.KeyIdOf(written), keyId, StringComparison.Ordinal))
            {
                continue;
            }

            try
            {
                return new Ed25519PublicKeyParameters(Convert.FromBase64String(written));
            }
            catch (ArgumentException)
            {
                continue;
            }
        }

        return null;
    }

    /// <summary>
    /// Canonical base64-URL only: what <see cref="Sign"/> writes, so a segment that decodes but would be written
    /// differently is refused.
    /// </summary>
    private static bool TryDecode(string segment, out byte[] bytes)
    {
        bytes = [];

        // An empty segment decodes to no bytes and is allowed. An empty signature is still refused
        // by its length check.
        if (segment.Length == 0)
        {
            return true;
        }

        if (!Base64Url.IsValid(segment.AsSpan(), out var decodedLength))
        {
            return false;
        }

        var decoded = new byte[decodedLength];

        // Canonical only: a segment with padding or stray bits that re-encodes differently is
        // refused, so each payload has one accepted form.
        if (Base64Url.DecodeFromChars(segment.AsSpan(), decoded) != decodedLength
            || !string.Equals(Base64Url.EncodeToString(decoded), segment, StringComparison.Ordinal))
        {
            return false;
        }

        bytes = decoded;
        return true;
    }
}
