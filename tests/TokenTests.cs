/*
 * Tests the access tokens that AddJalronorTokens composes from the Authentication settings. A
 * FixedTime clock is registered so that expiry is exact. Issued tokens are read back as
 * JsonWebToken to check their claims. They are validated through TokenValidation.ParametersFor,
 * either from the container's options, keys and clock or from TokenOptions built by hand. Tests
 * cover missing or invalid settings, a wrong issuer, audience or key, expiry, and acceptance under
 * the previous key after rotation.
 */
using System.Security.Cryptography;
using Jalronor.Sdk.Composition.Settings;
using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Tokens;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;

namespace Jalronor.Sdk.Security.Tests;

public sealed class TokenTests
{
    /// <summary>
    /// The one instant both issuing and validating clocks stand at, unless a test passes another.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 12, 14, 9, 0, 0, TimeSpan.Zero);
    private static readonly string Key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    private static readonly string OtherKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    private static readonly AccessTokenRequest Request = new()
    {
        User = new UserId(Guid.NewGuid()),
        Tenant = new TenantId(Guid.NewGuid()),
        Session = new SessionId(Guid.NewGuid()),
        Name = "Ada",
        EmailVerified = true,
        Access = AccessGrant.Of(Access.Parse("notes.notes:write")),
    };

    /// <summary>
    /// Builds options for the validation side directly, without a container; only the named
    /// arguments differ from the issuing defaults.
    /// </summary>
    private static TokenOptions Settings(
        string? key = null, string? previous = null, string issuer = "https://issuer.test", string audience = "notes")
        => new() { SigningKey = key ?? Key, PreviousSigningKey = previous, Issuer = issuer, Audience = audience };

    private static IServiceProvider Composed(params (string Key, string? Value)[] settings)
    {
        var host = HostScope.Of(settings);
        // The clock is registered before the tokens are added, so the issuer uses it for the issue
        // time.
        host.Services.AddSingleton<TimeProvider>(new FixedTime(Now));
        host.Services.AddJalronorTokens(host.Configuration);

        return host.Services.BuildServiceProvider();
    }

    /// <summary>
    /// Passes only key, issuer and audience, so no lifetime is set here.
    /// </summary>
    private static string Issued(TokenOptions settings)
        => Composed(
                ("Authentication:SigningKey", settings.SigningKey),
                ("Authentication:Issuer", settings.Issuer),
                ("Authentication:Audience", settings.Audience))
            .GetRequiredService<IAccessTokenIssuer>().Issue(Request).Value;

    /// <summary>
    /// Validation uses its own clock at the given instant, so expiry can be tested by moving only
    /// that instant.
    /// </summary>
    private static bool IsValid(string token, TokenOptions settings, DateTimeOffset? at = null)
        => new JsonWebTokenHandler()
            .ValidateTokenAsync(token, TokenValidation.ParametersFor(settings, new FixedTime(at ?? Now)))
            .GetAwaiter().GetResult().IsValid;

    [Fact]
    public async Task An_issued_token_carries_the_claims_expires_by_the_registered_clock_and_validates()
    {
        var services = Composed(
            ("Authentication:SigningKey", Key),
            ("Authentication:Issuer", "https://issuer.test"),
            ("Authentication:Audience", "notes"),
            ("Authentication:AccessTokenLifetime", "00:10:00"));

        var issued = services.GetRequiredService<IAccessTokenIssuer>().Issue(Request);

        // A lifetime of 00:10:00 from 09:00 gives an expiry of 09:10 on the fixed date.
        Assert.Equal(Now.AddMinutes(10), issued.ExpiresAt);
        var token = new JsonWebToken(issued.Value);
        Assert.Equal(Request.User.ToCanonicalString(), token.Subject);
        Assert.Equal(Request.Tenant.ToCanonicalString(), token.GetClaim("tenant_id").Value);
        Assert.Equal(Request.Session.ToCanonicalString(), token.GetClaim("sid").Value);
        Assert.Equal("Ada", token.GetClaim("name").Value);
        Assert.Equal("true", token.GetClaim("email_verified").Value);
        // The single access in the grant appears as its parsed text.
        Assert.Equal("notes.notes:write", token.GetClaim("access").Value);

        // Parameters come from the same container as the issuer, so key and clock match what
        // signed the token.
        var parameters = TokenValidation.ParametersFor(
            services.GetRequiredService<IOptionsMonitor<TokenOptions>>(),
            services.GetRequiredService<SigningKeys>(),
            services.GetRequiredService<TimeProvider>());
        Assert.True((await new JsonWebTokenHandler().ValidateTokenAsync(issued.Value, parameters)).IsValid);
    }

    [Fact]
    public void Unfilled_and_invalid_authentication_settings_are_refused()
    {
        // Missing settings surface when Issue is called, not when the container is built. Both
        // missing names appear in one message.
        var unfilled = Assert.Throws<SettingNotFilledException>(
            () => Composed(("Authentication:Audience", "notes")).GetRequiredService<IAccessTokenIssuer>().Issue(Request));
        Assert.Contains("'Authentication:SigningKey'", unfilled.Message);
        Assert.Contains("'Authentication:Issuer'", unfilled.Message);

        Assert.Throws<OptionsValidationException>(() => Issued(Settings(key: "not base64!")));
        // A key that is valid base64 but 16 bytes long is refused like one that is not base64.
        Assert.Throws<OptionsValidationException>(() => Issued(Settings(key: Convert.ToBase64String(new byte[16]))));
    }

    [Fact]
    public void A_token_of_another_issuer_audience_or_key_or_past_its_expiry_is_refused()
    {
        var token = Issued(Settings());

        Assert.True(IsValid(token, Settings()));
        Assert.False(IsValid(token, Settings(issuer: "https://elsewhere.test")));
        Assert.False(IsValid(token, Settings(audience: "billing")));
        Assert.False(IsValid(token, Settings(key: OtherKey)));
        // No lifetime was set for this token, so it is refused 15 minutes after issue because the
        // default lifetime runs out before then.
        Assert.False(IsValid(token, Settings(), Now.AddMinutes(15)));
    }

    [Fact]
    public void A_token_signed_with_the_previous_key_is_still_accepted_after_a_rotation()
    {
        var token = Issued(Settings());

        // OtherKey now signs, and the old key, kept as PreviousSigningKey, still validates earlier
        // tokens.
        Assert.True(IsValid(token, Settings(key: OtherKey, previous: Key)));
    }
}
