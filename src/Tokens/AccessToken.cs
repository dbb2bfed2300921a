namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
///     Represents a just-issued signed access token and when it stops being valid.
/// </summary>
public sealed record AccessToken
{
    /// <summary>
    ///     Gets the serialized token string.
    /// </summary>
    public required string Value { get; init; }

    /// <summary>
    ///     Gets the moment at which the token ceases to be accepted.
    /// </summary>
    public required DateTimeOffset ExpiresAt { get; init; }
}
