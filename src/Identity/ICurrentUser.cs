using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Security.Identity;

/// <summary>
/// Who the work is running on behalf of at the moment it asks.
/// </summary>
/// <remarks>
/// Answered from the scope.
/// </remarks>
public interface ICurrentUser
{
    /// <summary>
    /// The identifier Jalronor gave the user — <see langword="null"/> where nobody is signed in.
    /// </summary>
    UserId? Id { get; }

    /// <summary>
    /// What the user is called where they are asked for — <see langword="null"/> where nobody is signed in or none was given.
    /// </summary>
    string? Name { get; }

    /// <summary>
    /// What the user is allowed to do.
    /// </summary>
    Authorization.AccessGrant Access { get; }

    /// <summary>
    /// Whether somebody is signed in at all.
    /// </summary>
    bool IsAuthenticated { get; }

    /// <summary>
    /// Whether the user's e-mail address is known to have been verified.
    /// </summary>
    bool IsEmailVerified { get; }
}
