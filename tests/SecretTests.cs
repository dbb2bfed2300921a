/*
 * Tests the secret cipher that AddJalronorSecrets composes from the Secrets settings. Sealing
 * binds a value to associated data. The sealed string starts with a version and the active key id.
 * Opening looks up a held key by the id in that prefix. It refuses other data, unheld keys and
 * malformed input with SecretCipherException. Key settings that could not seal are refused by
 * options validation when the cipher is resolved.
 */
using System.Security.Cryptography;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Secrets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Security.Tests;

public sealed class SecretTests
{
    /// <summary>
    /// Fresh random 32-byte keys for each test run, so no sealed value depends on a fixed key.
    /// </summary>
    private static readonly string First = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    private static readonly string Second = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The cipher of a process holding <paramref name="keys"/>, writing with <paramref name="active"/>.
    /// </summary>
    private static ISecretCipher Cipher(string? active, (string Id, string Material)[] keys, string? environment = null)
    {
        // Each key becomes two indexed entries so that configuration binds them as an array. For
        // example, [("k1", First), ("k2", Second)] gives EncryptionKeys:0:Id=k1,
        // EncryptionKeys:0:Material=First, EncryptionKeys:1:Id=k2 and so on. ActiveKeyId and
        // Environment are appended even when null.
        var settings = keys
            .SelectMany((key, index) => new (string, string?)[]
            {
                ($"Secrets:EncryptionKeys:{index}:Id", key.Id),
                ($"Secrets:EncryptionKeys:{index}:Material", key.Material),
            })
            .Append(("Secrets:ActiveKeyId", active))
            .Append(("Secrets:Environment", environment));
        var host = HostScope.Of([.. settings]);
        host.Services.AddJalronorSecrets(host.Configuration);

        // Options validation failures surface from this resolution, which the refusal test relies
        // on.
        return host.Services.BuildServiceProvider().GetRequiredService<ISecretCipher>();
    }

    [Fact]
    public void A_sealed_secret_opens_with_the_data_it_was_bound_to()
    {
        var cipher = Cipher("k1", [("k1", First)]);

        var sealedSecret = cipher.Protect("smtp-password", "mail:smtp");

        // The prefix carries the version and the active key id, and the plaintext does not appear
        // in the output.
        Assert.StartsWith("v1:k1:", sealedSecret);
        Assert.DoesNotContain("smtp-password", sealedSecret);
        Assert.Equal("smtp-password", cipher.Unprotect(sealedSecret, "mail:smtp"));
    }

    [Fact]
    public void A_secret_is_refused_under_other_data_a_key_not_held_or_when_it_is_no_sealed_secret()
    {
        var cipher = Cipher("k1", [("k1", First)]);
        var sealedSecret = cipher.Protect("smtp-password", "mail:smtp");

        // The same key under different associated data is refused, and the exception still reports
        // the key it tried.
        var moved = Assert.Throws<SecretCipherException>(() => cipher.Unprotect(sealedSecret, "mail:imap"));
        Assert.Equal("k1", moved.KeyId);

        var stranger = Cipher("k2", [("k2", Second)]);
        // A cipher that does not hold k1 cannot open the value, and its message points to the key
        // setting.
        var unheld = Assert.Throws<SecretCipherException>(() => stranger.Unprotect(sealedSecret, "mail:smtp"));
        Assert.Contains("Secrets:EncryptionKeys", unheld.Message);

        var garbled = Assert.Throws<SecretCipherException>(() => cipher.Unprotect("v1:k1:not-a-secret", "mail:smtp"));
        // A body that is no sealed secret gives no key id, even though its prefix names k1.
        Assert.Null(garbled.KeyId);
    }

    [Fact]
    public void A_value_sealed_before_a_key_rotation_still_opens()
    {
        var before = Cipher("k1", [("k1", First)]).Protect("smtp-password", "mail:smtp");

        // After rotation k1 stays in the list for reading, while writing moves to the active k2.
        var rotated = Cipher("k2", [("k1", First), ("k2", Second)]);

        Assert.Equal("smtp-password", rotated.Unprotect(before, "mail:smtp"));
        Assert.StartsWith("v1:k2:", rotated.Protect("smtp-password", "mail:smtp"));
    }

    [Fact]
    public void Key_settings_a_process_could_not_seal_with_are_refused_at_resolution()
    {
        string Refusal(string? active, (string Id, string Material)[] keys, string? environment = null)
            => Assert.Throws<OptionsValidationException>(() => Cipher(active, keys, environment)).Message;

        Assert.Contains("names no key", Refusal(null, []));
        Assert.Contains("the same key identifier twice", Refusal("k1", [("k1", First), ("k1", Second)]));
        // The key's length is judged, not its content: 16 bytes where 32 are required.
        Assert.Contains("is not 32 bytes in base64", Refusal("k1", [("k1", Convert.ToBase64String(new byte[16]))]));
        Assert.Contains("is not among the keys this process holds", Refusal("k2", [("k1", First)]));
        // Under Production, the key named here is refused, as the message shows.
        Assert.Contains(
            "this process runs as Production",
            Refusal("development-laptop", [("development-laptop", First)], "Production"));
    }
}
