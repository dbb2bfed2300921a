using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;

namespace Jalronor.Sdk.Security.Identity;

/// <summary>
/// Who asked, on whose behalf, and what that person is allowed to touch.
/// </summary>
public sealed class AuthenticatedUser : ICurrentUser
{
    /// <summary>The user the work is done on behalf of.</summary>
    private readonly UserId _id;

    /// <inheritdoc />
    public required UserId Id
    {
        get => _id;
        // An empty UserId throws here. Every AuthenticatedUser therefore carries a user, even one
        // built with an object initializer.
        init => _id = value.IsEmpty
            ? throw new ArgumentException("An authenticated user carries the user the work is done on behalf of, and this one names none.", nameof(value))
            : value;
    }

    /// <summary>Whom to call in emails and in logs, when there is one.</summary>
    public string? Name { get; init; }

    /// <inheritdoc />
    public required AccessGrant Access { get; init; }

    /// <summary>
    /// Implemented explicitly, so the interface sees a nullable Id while the class exposes a
    /// non-null one.
    /// </summary>
    UserId? ICurrentUser.Id => Id;

    /// <summary>Whether the person confirmed the address they signed in with.</summary>
    public bool IsEmailVerified { get; init; }

    /// <inheritdoc />
    public bool IsAuthenticated => true;
}
