using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;

namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
///     Describes whom an access token is issued to and what the user is granted.
/// </summary>
public sealed record AccessTokenRequest
{
    /// <summary>
    ///     Gets the requested user.
    /// </summary>
    public required UserId User { get; init; }

    /// <summary>
    ///     Gets the workspace the token is scoped to.
    /// </summary>
    public required TenantId Tenant { get; init; }

    /// <summary>
    ///     Gets the session the token belongs to.
    /// </summary>
    public required SessionId Session { get; init; }

    /// <summary>
    ///     Gets the name to put in the token, or <see langword="null"/> to put no name.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    ///     Gets a value indicating whether the user's e-mail address has been verified.
    /// </summary>
    public bool EmailVerified { get; init; }

    /// <summary>
    ///     Gets what the user may do.
    /// </summary>
    public required AccessGrant Access { get; init; }
}
