using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Jalronor.Sdk.Security.Tokens;

public static class TokenValidation
{
    /// <summary>The standard parameter set over a set of settings taken on their own.</summary>
    /// <param name="options">Carries the keys, the issuer and the audience.</param>
    /// <param name="time">The clock tokens are judged against. Defaults to the system's.</param>
    public static TokenValidationParameters ParametersFor(TokenOptions options, TimeProvider? time = null)
    {
        ArgumentNullException.ThrowIfNull(options);

        // A fixed binding that never reports a change, so keys, issuer and audience stay as they
        // were when this was called.
        var settings = new FixedSettings(options);

        return ParametersFor(settings, new SigningKeys(settings), time);
    }

    /// <summary>
    /// The standard parameter set over the binding the host resolved its settings through, so a key changed in the
    /// configuration takes effect for every request that follows it rather than only for those begun at startup.
    /// </summary>
    /// <param name="options">
    /// The binding to read the issuer and the audience from, read again on each validation, so it is never stale.
    /// </param>
    /// <param name="keys">The binding the keys the signature is verified against are resolved through.</param>
    /// <param name="time">The clock tokens are judged against. Defaults to the system's.</param>
    public static TokenValidationParameters ParametersFor(
        IOptionsMonitor<TokenOptions> options, SigningKeys keys, TimeProvider? time = null)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(keys);

        // Captured once. Every lifetime check reads this clock, which lets a test hold time still
        // with a fake provider.
        var clock = time ?? TimeProvider.System;

        return new TokenValidationParameters
        {
            LifetimeValidator = (notBefore, expires, _, _) => IsLive(notBefore, expires, clock.GetUtcNow()),

            ValidateIssuer = true,
            IssuerValidator = (issuer, _, _) => IssuerOf(issuer, options.CurrentValue),

            ValidateAudience = true,
            AudienceValidator = (audiences, _, _) => IsAddressedTo(audiences, options.CurrentValue),

            ValidateLifetime = true,
            RequireExpirationTime = true,
            // A token is good until its own claims say otherwise, instead of the library's default five minutes more.
            ClockSkew = TimeSpan.Zero,

            ValidateIssuerSigningKey = true,
            // A token that is not signed at all is refused.
            RequireSignedTokens = true,
            IssuerSigningKeyResolver = (_, _, _, _) => keys.Accepted,
            ValidAlgorithms = ["HS256"],
        };
    }

    /// <summary>
    /// Tokens minted by another authority are refused, and a configuration with no issuer at all accepts none.
    /// </summary>
    private static string IssuerOf(string? issuer, TokenOptions settings)
    {
        // An issuer that is not configured is not one a token could have been minted by.
        if (string.IsNullOrWhiteSpace(settings.Issuer) || !string.Equals(issuer, settings.Issuer, StringComparison.Ordinal))
        {
            throw new SecurityTokenInvalidIssuerException("The token was not issued under the name this application issues its tokens under.")
            { InvalidIssuer = issuer };
        }

        return issuer;
    }

    /// <summary>One of the audiences named in the token is this process' own.</summary>
    private static bool IsAddressedTo(IEnumerable<string> audiences, TokenOptions settings)
        => !string.IsNullOrWhiteSpace(settings.Audience) && audiences.Any(audience => string.Equals(audience, settings.Audience, StringComparison.Ordinal));

    /// <summary>
    /// The expiry is exclusive and not-before is inclusive. A token with no expiry is never live,
    /// and a missing not-before puts no limit on the start.
    /// </summary>
    private static bool IsLive(DateTime? notBefore, DateTime? expires, DateTimeOffset now)
        => expires is { } until && now < Utc(until)
            && (notBefore is not { } from || now >= Utc(from));

    /// <summary>
    /// The library hands over UTC values whose Kind may be unspecified. This stamps them as UTC
    /// without converting them, so no local offset is applied.
    /// </summary>
    private static DateTimeOffset Utc(DateTime instant) => new(DateTime.SpecifyKind(instant, DateTimeKind.Utc), TimeSpan.Zero);

    private sealed class FixedSettings(TokenOptions value) : IOptionsMonitor<TokenOptions>
    {
        public TokenOptions CurrentValue => value;

        public TokenOptions Get(string? name) => value;

        /// <summary>
        /// Returning null means no change listener is ever registered, which is consistent with
        /// settings that never change.
        /// </summary>
        public IDisposable? OnChange(Action<TokenOptions, string?> listener) => null;
    }
}
