using System.ComponentModel.DataAnnotations;
using Jalronor.Sdk.Composition.Settings;

namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
/// Bound from the "Authentication" section. Both lifetimes below are plain defaults, with no range
/// check here.
/// </summary>
public sealed class TokenOptions
{
    public const string SectionName = "Authentication";

    /// <summary>256 bits: the output length of the HMAC-SHA256 tokens are signed with.</summary>
    public const int MinimumSigningKeyBytes = 256 / 8;

    /// <summary>
    /// The sealing key, the one token producers sign with now. After a rotation it becomes the previous key, and
    /// verification accepts both: the key named here and the one it displaced.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    [Setting(Kind = AppSettingKind.AppSecret, Generated = true,
        DevelopmentValue = "ZGV2ZWxvcG1lbnQtb25seS1zaWduaW5nLWtleS1vZi10aGUtbWFjaGluZS1vZi13aG9ldmVyLWRldmVsb3Bz")]
    public string? SigningKey { get; set; }

    /// <summary>
    /// The key <see cref="SigningKey"/> replaced, still accepted on verification. <c>null</c> where the key has never
    /// been rotated.
    /// </summary>
    [Setting(Kind = AppSettingKind.AppSecret)]
    public string? PreviousSigningKey { get; set; }

    /// <summary>Carried as a claim on every token, and required back on validation.</summary>
    [Required(AllowEmptyStrings = false)]
    [Setting(DevelopmentValue = "https://localhost")]
    public string Issuer { get; set; } = default!;

    /// <summary>Required back on validation too, on the same grounds.</summary>
    [Required(AllowEmptyStrings = false)]
    [Setting(DevelopmentValue = "https://localhost")]
    public string Audience { get; set; } = default!;

    /// <summary>
    /// No check that this stays shorter than the refresh lifetime, and a zero or negative value is
    /// accepted.
    /// </summary>
    public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromMinutes(15);

    public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(14);
}
