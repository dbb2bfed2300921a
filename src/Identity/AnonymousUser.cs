using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;

namespace Jalronor.Sdk.Security.Identity;

/// <summary>
/// A visitor who is not signed in, which is a state and not an error.
/// </summary>
/// <remarks>
/// Two people non-authenticated are still two different people, but that is the concern of a caller that needs the difference,
/// and the cheapest thing for one that doesn't is an instance everybody shares.
/// </remarks>
public sealed class AnonymousUser : ICurrentUser
{
    /// <summary>The one shared instance.</summary>
    public static readonly AnonymousUser Instance = new();

    /// <summary>
    /// The constructor is private, so Instance is the only AnonymousUser there is.
    /// </summary>
    private AnonymousUser()
    {
    }

    /// <inheritdoc />
    public UserId? Id => null;

    /// <inheritdoc />
    public string? Name => null;

    /// <inheritdoc />
    public AccessGrant Access => AccessGrant.Nothing;

    /// <inheritdoc />
    public bool IsEmailVerified => false;

    /// <inheritdoc />
    public bool IsAuthenticated => false;
}
