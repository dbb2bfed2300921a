/*
 * Tests Ed25519 signed envelopes. Sign turns a payload and a base64 seed into a dot-separated
 * token. TryOpen checks the token against a list of public keys and hands back the payload only on
 * success. Tampering, a foreign key and non-canonical padding are all refused with an empty
 * payload. Malformed seeds are refused, and the error names the setting they came from.
 */
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.Security.Signatures;

namespace Jalronor.Sdk.Security.Tests;

public sealed class SignedEnvelopeTests
{
    /// <summary>
    /// The setting name passed to Ed25519Keys only so that errors can name it.
    /// </summary>
    private const string Setting = "Federation:SigningSeed";

    private static readonly string Seed = Convert.ToBase64String(RandomNumberGenerator.GetBytes(Ed25519Keys.KeyBytes));

    [Fact]
    public void A_signed_envelope_opens_with_the_public_key_of_its_seed()
    {
        var token = SignedEnvelope.Sign("{\"grant\":\"notes\"}"u8, Seed);

        // Public keys are given as a list, so a token opens if any listed key verifies it.
        Assert.True(SignedEnvelope.TryOpen(token, [Ed25519Keys.PublicKeyOf(Seed, Setting)], out var payload));
        Assert.Equal("{\"grant\":\"notes\"}", Encoding.UTF8.GetString(payload));
    }

    [Fact]
    public void A_tampered_foreign_or_non_canonical_envelope_is_refused()
    {
        var keys = new[] { Ed25519Keys.PublicKeyOf(Seed, Setting) };
        var token = SignedEnvelope.Sign("{\"grant\":\"notes\"}"u8, Seed);
        var parts = token.Split('.');

        // Altering one character of the second segment must break the signature check.
        var tampered = $"{parts[0]}.{parts[1].Replace('n', 'm')}.{parts[2]}";
        Assert.False(SignedEnvelope.TryOpen(tampered, keys, out _));

        var foreignSeed = Convert.ToBase64String(RandomNumberGenerator.GetBytes(Ed25519Keys.KeyBytes));
        Assert.False(SignedEnvelope.TryOpen(token, [Ed25519Keys.PublicKeyOf(foreignSeed, Setting)], out _));

        // Padding decodes to the same signature, but is not how Sign writes one.
        Assert.False(SignedEnvelope.TryOpen(token + "==", keys, out var payload));
        // On refusal the payload is empty, not partial.
        Assert.Empty(payload);
    }

    [Fact]
    public void What_is_not_a_seed_is_refused_naming_the_setting()
    {
        // A blank seed is refused, and the message names the setting.
        Assert.Contains(Setting, Assert.Throws<InvalidOperationException>(() => Ed25519Keys.SeedOf(" ", Setting)).Message);
        Assert.Throws<InvalidOperationException>(() => Ed25519Keys.SeedOf("not base64!", Setting));
        // Valid base64 of the wrong length, 64 bytes, is refused like malformed text.
        Assert.Throws<InvalidOperationException>(() => Ed25519Keys.SeedOf(Convert.ToBase64String(new byte[64]), Setting));
        // Sign reports a 16-byte seed with ArgumentException, where SeedOf uses
        // InvalidOperationException.
        Assert.Throws<ArgumentException>(() => SignedEnvelope.Sign("{}"u8, Convert.ToBase64String(new byte[16])));
    }
}
