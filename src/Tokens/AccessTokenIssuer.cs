using Jalronor.Sdk.Composition.Settings;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.Linq;

namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
///     Issues access tokens signed with the current signing key.
/// </summary>
public sealed class AccessTokenIssuer : IAccessTokenIssuer
{
    private readonly IOptionsMonitor<TokenOptions> _options;
    private readonly SigningKeys _keys;
    private readonly TimeProvider _time;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AccessTokenIssuer"/> class.
    /// </summary>
    /// <param name="options">The token settings, watched so a change applies to tokens issued afterwards.</param>
    /// <param name="keys">The ring of signing keys, of which the active one signs new tokens.</param>
    /// <param name="time">The time source when the token was issued.</param>
    public AccessTokenIssuer(IOptionsMonitor<TokenOptions> options, SigningKeys keys, TimeProvider time)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentNullException.ThrowIfNull(time);

        _options = options;
        _keys   = keys;
        _time   = time;
    }

    /// <inheritdoc />
    public AccessToken Issue(AccessTokenRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Read the settings once, so a change mid-issue cannot mix two configurations into one token.
        var settings = _options.CurrentValue;
        var unfilled = Unfilled(settings);
        if (unfilled is not null && unfilled.Count > 0)
            throw new SettingNotFilledException(unfilled);

        var issuedAt  = _time.GetUtcNow();
        var expiresAt = issuedAt + settings.AccessTokenLifetime;

        var claims = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["sub"]  = request.User.ToCanonicalString(),
            ["tenant_id"]  = request.Tenant.ToCanonicalString(),
            ["sid"]  = request.Session.ToCanonicalString(),
            // `jti` makes every issued token uniquely addressable.
            ["jti"]  = Guid.CreateVersion7().ToString(),
            ["email_verified"] = request.EmailVerified,
        };

        if (!string.IsNullOrWhiteSpace(request.Name))
            claims["name"] = request.Name;

        if (request.Access.Granted.Count > 0)
            claims["access"] = request.Access.Granted.Select(access => access.ToString()).ToArray();

        var descriptor = new SecurityTokenDescriptor
        {
            Issuer = settings.Issuer,
            Audience = settings.Audience,
            IssuedAt  = issuedAt.UtcDateTime,
            NotBefore = issuedAt.UtcDateTime,
            Expires = expiresAt.UtcDateTime,
            Claims  = claims,
            SigningCredentials = new SigningCredentials(_keys.ActiveOf(settings), SecurityAlgorithms.HmacSha256),
        };

        var handler = new Microsoft.IdentityModel.JsonWebTokens.JsonWebTokenHandler();

        return new AccessToken
        {
            Value = handler.CreateToken(descriptor),
            ExpiresAt = expiresAt,
        };
    }

    private static List<string> Unfilled(TokenOptions settings)
    {
        var unfilled = new List<string>();

        if (string.IsNullOrWhiteSpace(settings.SigningKey))
            unfilled.Add("Authentication:SigningKey");
        if (string.IsNullOrWhiteSpace(settings.Issuer))
            unfilled.Add("Authentication:Issuer");
        if (string.IsNullOrWhiteSpace(settings.Audience))
            unfilled.Add("Authentication:Audience");

        return unfilled;
    }
}
