using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
/// The keys signature verification accepts. They are resolved against the current configuration every time any is
/// asked for, so a secret changed in the configuration takes effect for every request that arrives after the change.
/// </summary>
public sealed class SigningKeys
{
    private readonly IOptionsMonitor<TokenOptions> _options;

    /// <summary>
    /// The decoding of the settings last asked about, kept until the configuration changes. Decoding secret strings
    /// into key material is paid once per setting rather than once per request, since the properties below are read
    /// on every request.
    /// </summary>
    private Decoded? _decoded;

    public SigningKeys(IOptionsMonitor<TokenOptions> options)
    {
        ArgumentNullException.ThrowIfNull(options);

        _options = options;
    }

    /// <summary>The key every token is sealed with right now.</summary>
    public SymmetricSecurityKey Active => ActiveOf(_options.CurrentValue);

    /// <summary>The key the active one replaced, still accepted for the tokens it signed.</summary>
    public SymmetricSecurityKey? Previous => Of(_options.CurrentValue).Previous;

    /// <summary>Every key verification reads with: the sealing one and the one behind it.</summary>
    public IReadOnlyList<SecurityKey> Accepted => Of(_options.CurrentValue).Accepted;

    /// <summary>
    /// The sealing key <paramref name="settings"/> names. A configuration that names none fails here, where a key is
    /// needed to sign.
    /// </summary>
    internal SymmetricSecurityKey ActiveOf(TokenOptions settings)
        => Of(settings).Active ?? throw new Composition.Settings.SettingNotFilledException(
               $"{TokenOptions.SectionName}:{nameof(TokenOptions.SigningKey)}");

    /// <summary>
    /// The keys a given reading of the settings names. Only the last reading's decoding is kept, so a reading that
    /// differs from it is decoded afresh.
    /// </summary>
    private Decoded Of(TokenOptions settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // A plain field with volatile reads and writes: two threads may both decode the same
        // settings and each store its result, which only repeats work, since each Decoded is
        // complete before it is published.
        var hit = Volatile.Read(ref _decoded);

        // Both secrets are compared as strings, so a change to either one, including to or from
        // null, forces a fresh decode.
        if (hit is not null
            && string.Equals(hit.SigningKey, settings.SigningKey, StringComparison.Ordinal)
            && string.Equals(hit.PreviousSigningKey, settings.PreviousSigningKey, StringComparison.Ordinal))
        {
            return hit;
        }

        // A secret that is not base64 or is too short throws here on every read until the
        // configuration is corrected, because a failed decode is never stored.
        var decoded = Decoded.From(settings.SigningKey, settings.PreviousSigningKey);

        Volatile.Write(ref _decoded, decoded);

        return decoded;
    }

    private sealed record Decoded
    {
        public required string? SigningKey { get; init; }

        public required string? PreviousSigningKey { get; init; }

        public required SymmetricSecurityKey? Active { get; init; }

        public required SymmetricSecurityKey? Previous { get; init; }

        public required IReadOnlyList<SecurityKey> Accepted { get; init; }

        public static Decoded From(string? signingKey, string? previousSigningKey)
        {
            // Blank or whitespace means not set. A blank previous key simply drops rotation, while
            // a blank active key is only reported by ActiveOf.
            var active = string.IsNullOrWhiteSpace(signingKey)
                ? null : Decode(signingKey, nameof(TokenOptions.SigningKey));

            var previous = string.IsNullOrWhiteSpace(previousSigningKey)
                ? null : Decode(previousSigningKey, nameof(TokenOptions.PreviousSigningKey));

            // Ordered newest first, so the key tokens are sealed with now is the one tried first.
            IReadOnlyList<SecurityKey> accepted = active is null
                ? []
                : previous is null
                    ? [active]
                    : [active, previous];

            return new Decoded
            {
                SigningKey = signingKey,
                PreviousSigningKey = previousSigningKey,
                Active = active,
                Previous = previous,
                Accepted = accepted,
            };
        }
    }

    private static SymmetricSecurityKey Decode(string key, string setting)
    {
        // SigningKeyMaterial.TryDecode reads standard base64, so a base64url secret written with
        // '-' or '_' is refused here.
        if (!SigningKeyMaterial.TryDecode(key, out var secret))
        {
            throw new InvalidOperationException(
                $"'{TokenOptions.SectionName}:{setting}' has to be a secret written in base64, and this one is not.");
        }

        // RFC 7518 asks for an HMAC key at least as long as the hash's output.
        if (secret.Length < TokenOptions.MinimumSigningKeyBytes)
        {
            throw new InvalidOperationException(
                $"'{TokenOptions.SectionName}:{setting}' has to be at least {TokenOptions.MinimumSigningKeyBytes} bytes once decoded, " +
                $"and this one is {secret.Length}.");
        }

        // The key id is derived from the secret, so the same secret always gets the same id across
        // processes and restarts.
        return new SymmetricSecurityKey(secret) { KeyId = SigningKeyMaterial.IdentifierOf(secret) };
    }
}
