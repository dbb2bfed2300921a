using System.Text.RegularExpressions;
using Microsoft.Extensions.Hosting;

namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// The secret keys one process of a deployment holds, among which the one it writes with and every one it is able to read back.
/// </summary>
/// <remarks>
/// A secret is written under one key and remains readable only of a process that holds that key. Reading with any key the
/// process holds is what lets a key be rotated: a row written under the old key stays readable while the new one writes.
/// </remarks>
public sealed partial class SecretKeyRing
{
    /// <summary>What AES-256 is keyed with, and so what a key's bytes are.</summary>
    public const int MaterialLength = 32;

    /// <summary>The prefix a key meant for development carries.</summary>
    public const string DevelopmentKeyIdPrefix = "development-";

    /// <summary>What one key's bytes are, against its identifier.</summary>
    private readonly IReadOnlyDictionary<string, byte[]> _keys;

    /// <summary>
    /// For the one it is, which is <see cref="Of"/>.
    /// </summary>
    /// <param name="keys">The keys, their bytes already drawn.</param>
    /// <param name="activeKeyId">The one the process writes with.</param>
    /// <param name="keysSetting">The setting the keys are held in.</param>
    private SecretKeyRing(IReadOnlyDictionary<string, byte[]> keys, string activeKeyId, string keysSetting)
    {
        // The dictionary is kept as given. Of builds it with an ordinal comparer, so lookups are
        // case-sensitive.
        _keys = keys;
        ActiveKeyId = activeKeyId;
        KeysSetting = keysSetting;
    }

    /// <summary>The one the process writes with.</summary>
    public string ActiveKeyId { get; }

    /// <summary>The setting the keys are held in, which a message says where a key is put.</summary>
    public string KeysSetting { get; }

    /// <summary>The bytes the active key stands for, which are what writes are keyed with.</summary>
    public byte[] ActiveMaterial => _keys[ActiveKeyId];

    /// <summary>
    /// The bytes one key is keyed with.
    /// </summary>
    /// <param name="keyId">The key to read with.</param>
    /// <returns>Its bytes, or <see langword="null"/> when this process does not hold it and the caller decides what that is told of.</returns>
    public byte[]? MaterialOf(string keyId)
    {
        // Returns null for an id this process does not hold. "Key1" and "key1" are different keys.
        return _keys.GetValueOrDefault(keyId);
    }

    /// <summary>
    /// A ring over what a setting named, which is where the keys' characters and the material's length are decided.
    /// </summary>
    /// <param name="keys">What the setting named.</param>
    /// <param name="activeKeyId">What it named as the one to write with.</param>
    /// <param name="keysSetting">The setting the keys are held in, for the words a message is said in.</param>
    /// <param name="activeKeySetting">The setting the active key is held in, which the same words name it by.</param>
    /// <returns>The ring.</returns>
    /// <exception cref="InvalidOperationException">The settings are ones a process could not seal with.</exception>
    public static SecretKeyRing Of(
        IReadOnlyList<SecretKeyOptions> keys,
        string? activeKeyId,
        string keysSetting,
        string activeKeySetting)
    {
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentException.ThrowIfNullOrWhiteSpace(keysSetting);
        ArgumentException.ThrowIfNullOrWhiteSpace(activeKeySetting);

        // The same refusal the validator makes at startup, for a ring built outside the host.
        var failures = FailuresOf(keys, activeKeyId, keysSetting, activeKeySetting);
        // Every failure is joined with a space into one message, so all the problems show at once.
        // No environment is passed here, so Of never refuses development keys.
        if (failures.Count > 0)
        {
            throw new InvalidOperationException(string.Join(' ', failures));
        }

        // ToDictionary would throw on a duplicate id and FromBase64String on bad material.
        // FailuresOf has already refused both. The active id is non-null because a blank one was
        // refused too.
        return new SecretKeyRing(
            keys.ToDictionary(key => key.Id, key => Convert.FromBase64String(key.Material), StringComparer.Ordinal),
            activeKeyId!,
            keysSetting);
    }

    /// <summary>
    /// Why a set of key options cannot back a ring, one saying per reason.
    /// </summary>
    /// <remarks>
    /// Empty where it can.
    /// </remarks>
    /// <param name="keys">What the setting named.</param>
    /// <param name="activeKeyId">What it named as the one to write with.</param>
    /// <param name="keysSetting">The key setting, for the words a message is said in.</param>
    /// <param name="activeKeySetting">The setting the active key is held in.</param>
    /// <param name="environment">The environment the process runs as, or <see langword="null"/> when it is not known.</param>
    /// <returns>One message per thing that prevents it.</returns>
    public static IReadOnlyList<string> FailuresOf(
        IReadOnlyList<SecretKeyOptions> keys,
        string? activeKeyId,
        string keysSetting,
        string activeKeySetting,
        string? environment = null)
    {
        ArgumentNullException.ThrowIfNull(keys);

        var failures = new List<string>();

        // An empty list also fails the active-key check below, so it gives at least two messages.
        if (keys.Count == 0)
        {
            failures.Add(
                $"'{keysSetting}' names no key. Every secret of this process is stored sealed, and a process that holds no key " +
                "cannot open one of them.");
        }

        foreach (var key in keys)
        {
            failures.AddRange(FailuresOf(key, keysSetting));
        }

        // Blank ids are left out, so two keys without an id are reported once each as missing and
        // not also as a duplicate.
        var ids = keys
            .Where(key => !string.IsNullOrWhiteSpace(key.Id))
            .Select(key => key.Id)
            .ToArray();
        // Ids are compared ordinally, so "Key" and "key" are distinct and not duplicates.
        if (ids.Distinct(StringComparer.Ordinal).Count() != ids.Length)
        {
            failures.Add($"'{keysSetting}' names the same key identifier twice, and a secret cites exactly one key.");
        }

        if (string.IsNullOrWhiteSpace(activeKeyId))
        {
            failures.Add(
                $"'{activeKeySetting}' names no key to write with. Reading works with any key this process holds, writing " +
                "only with the active one.");
        }
        else if (!ids.Contains(activeKeyId, StringComparer.Ordinal))
        {
            failures.Add($"'{activeKeySetting}' names the key '{activeKeyId}', which is not among the keys this process holds.");
        }

        // Development keys are checked last, and only when an environment was given.
        failures.AddRange(DevelopmentKeysIn(keys, activeKeyId, environment));

        return failures;
    }

    /// <summary>
    /// The development keys in a ring of production.
    /// </summary>
    /// <remarks>
    /// A key whose identifier starts with <see cref="DevelopmentKeyIdPrefix"/> is meant for development only, so a process that
    /// runs as production is refused it, whether it writes with it or only holds it.
    /// </remarks>
    /// <param name="keys">What the setting named.</param>
    /// <param name="activeKeyId">What it named as the one to write with.</param>
    /// <param name="environment">The environment the process runs as, or <see langword="null"/> when it is not known.</param>
    /// <returns>One saying per such key, or none when the environment is not production.</returns>
    private static IEnumerable<string> DevelopmentKeysIn(IReadOnlyList<SecretKeyOptions> keys, string? activeKeyId, string? environment)
    {
        // "production" and "PRODUCTION" both count as production. A null environment yields no
        // failures.
        if (!string.Equals(environment, Environments.Production, StringComparison.OrdinalIgnoreCase))
        {
            yield break;
        }

        // The active id is appended, so a development key named as active but not listed is
        // reported too. Distinct keeps an id that is both listed and active to one message. The
        // prefix is compared ordinally, so "Development-" does not match.
        var held = keys.Select(key => key.Id).Append(activeKeyId)
            .Where(id => id is not null && id.StartsWith(DevelopmentKeyIdPrefix, StringComparison.Ordinal))
            .Distinct(StringComparer.Ordinal);
        foreach (var id in held)
        {
            yield return
                $"The key '{id}' was drawn on the machine of whoever develops, and this process runs as {Environments.Production}. " +
                "A development key belongs to the machine it was drawn on, and a process of a deployment is keyed by the vault of that deployment.";
        }
    }

    /// <summary>
    /// Why one key cannot back a ring, one message per reason.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="keysSetting">The setting the keys are held in.</param>
    /// <returns>One message per reason, possibly none.</returns>
    private static IEnumerable<string> FailuresOf(SecretKeyOptions key, string keysSetting)
    {
        // A key without an id stops here, because the messages below name the key by its id.
        if (string.IsNullOrWhiteSpace(key.Id))
        {
            yield return $"A key of '{keysSetting}' names no identifier, and a secret is read back by the identifier of the key it was sealed with.";

            yield break;
        }

        // The pattern allows 1 to 64 characters and excludes ':'. An id can therefore never add a
        // part to a sealed secret's line.
        if (!Identifier().IsMatch(key.Id))
        {
            yield return
                $"The key identifier '{key.Id}' is not written with letters, digits, '-' and '_' alone, and the identifier is " +
                "written into the secret as it reads.";
        }

        // Exactly 32 bytes are needed. For example, 44 base64 characters ending in one '=' decode
        // to 32.
        var bytes = Material(key.Material);
        if (bytes is null || bytes.Length != MaterialLength)
        {
            yield return
                $"The material of the key '{key.Id}' is not {MaterialLength} bytes in base64, which is what AES-256 is keyed with.";
        }
    }

    /// <summary>
    /// The bytes base64 says, or null when it says none.
    /// </summary>
    /// <param name="material">The text.</param>
    /// <returns>What it decodes to, or <see langword="null"/>.</returns>
    private static byte[]? Material(string material)
    {
        // Null and whitespace-only material both count as none.
        if (string.IsNullOrWhiteSpace(material))
        {
            return null;
        }

        // Base64 never decodes to more bytes than it has characters, so this buffer always fits
        // the result.
        Span<byte> decoded = stackalloc byte[material.Length];
        return Convert.TryFromBase64String(material, decoded, out var length)
            ? decoded[..length].ToArray()
            : null;
    }

    /// <summary>
    /// What an identifier is limited to, which is what is written into the secret as it is read.
    /// </summary>
    /// <remarks>
    /// The identifier is written into every secret, so it is limited to characters that need no escaping there.
    /// </remarks>
    /// <returns>The expression.</returns>
    [GeneratedRegex("^[A-Za-z0-9_-]{1,64}$")]
    private static partial Regex Identifier();
}
