using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.Execution;

namespace Jalronor.Sdk.Security.Identity;

/// <summary>
/// Who the scope's context says it is, exposed as the <see cref="ICurrentUser"/> the rest of the SDK reads.
/// </summary>
/// <remarks>
/// The body of the user the scope entered, which is <see cref="AnonymousUser"/> where nobody is signed in, so a principal that
/// carries nobody is observed here exactly like one that was never given a user context.
/// </remarks>
public sealed class ScopedCurrentUser : ICurrentUser
{
    /// <summary>The scope, read for what it carries at the moment it is asked.</summary>
    private readonly ExecutionScope _scope;

    /// <summary>
    /// For the one it is.
    /// </summary>
    /// <param name="scope">The scope to observe.</param>
    public ScopedCurrentUser(ExecutionScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);

        // The scope is kept, not its user. Every read goes through Current at that moment, so a
        // user set after this object was built is still seen.
        _scope = scope;
    }

    /// <inheritdoc />
    public UserId? Id => _scope.Current.User.Id;

    /// <inheritdoc />
    public string? Name => _scope.Current.User.Name;

    /// <inheritdoc />
    public AccessGrant Access => _scope.Current.User.Access;

    /// <inheritdoc />
    public bool IsEmailVerified => _scope.Current.User.IsEmailVerified;

    /// <inheritdoc />
    public bool IsAuthenticated => _scope.Current.User.IsAuthenticated;
}
