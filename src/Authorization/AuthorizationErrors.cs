using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The errors the authorization behaviours make a piece of work fail with — what the <c>Result</c>
/// unsuccessful outcome carries where the work may not be done.
/// </summary>
public static class AuthorizationErrors
{
    /// <summary>
    /// Where the user does not have the permission the work asks of them.
    /// </summary>
    public static readonly Error PermissionDenied = new()
    {
        Code = PermissionDeniedCode,
        Message = "The user is not allowed to ask for this work.",
    };

    /// <summary>
    /// The code <see cref="PermissionDenied"/> carries, for whoever reads the stable part of an error
    /// rather than its wording.
    /// </summary>
    public const string PermissionDeniedCode = "security.permission_denied";

    /// <summary>
    /// Why a piece of work takes accesses the user does not have — naming what is missing and, where
    /// the piece of work takes any one of several accesses, that the user has none of them.
    /// </summary>
    public static Error PermissionDeniedFor(IReadOnlyCollection<Access> missing, PermissionMatch matching)
    {
        ArgumentNullException.ThrowIfNull(missing);

        // An empty list, which is what Missing returns for a satisfied grant, falls back to the
        // general wording.
        if (missing.Count is 0)
        {
            return PermissionDenied;
        }

        var names = string.Join(", ", missing.Select(access => access.ToString()));
        // The plural sentence needs both Any and more than one missing access. A single missing
        // access gets the singular sentence under either matching.
        var message = matching is PermissionMatch.Any && missing.Count > 1
            ? $"This work takes any one of {names}, and the user has none of them."
            : $"This work takes {names}, and the user does not have it.";

        // This keeps PermissionDenied's code so that readers of the code treat every denial alike;
        // only the message changes.
        return new Error { Code = PermissionDeniedCode, Message = message };
    }

    /// <summary>
    /// Where a piece of work declares no access it takes and the options do not let work declaring
    /// nothing through.
    /// </summary>
    public static readonly Error NoPermissionDeclared = new()
    {
        Code = "security.no_permission_declared",
        Message = "This work says nothing of the permission it takes, and work nobody decided upon is not done.",
    };

    /// <summary>
    /// Where the work is done on behalf of somebody but there is nobody in the scope to do it for.
    /// </summary>
    public static readonly Error NotAuthenticated = new()
    {
        Code = "security.not_authenticated",
        Message = "This work is done on behalf of somebody, and nobody is signed in.",
    };

    /// <summary>
    /// Where the work may only be done by a user whose e-mail address has been verified, and this user's has not.
    /// </summary>
    public static readonly Error EmailNotVerified = new()
    {
        Code = "security.email_not_verified",
        Message = "This work is done only for a user whose e-mail address has been verified, and this user's has not.",
    };
}
