using System.Reflection;

using Jalronor.Sdk.Security.Execution;
using Jalronor.Sdk.Security.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The exception <see cref="AuthorizationBehavior{TRequest,TResult}"/> and
/// <see cref="AuthorizationStreamBehavior{TRequest,TItem}"/> throw when a piece of work is refused.
/// </summary>
public sealed class AuthorizationDeniedException : Exception
{
    public AuthorizationDeniedException(Domain.Error error)
        : base(MessageOf(error))
    {
        Error = error;
    }

    /// <summary>
    /// Why the work is refused — what the application's boundary turns into an unsuccessful outcome.
    /// </summary>
    public Domain.Error Error { get; }

    /// <summary>
    /// This runs inside the base constructor call, so a null error is refused here before Error is
    /// ever assigned.
    /// </summary>
    private static string MessageOf(Domain.Error error)
    {
        ArgumentNullException.ThrowIfNull(error);
        return $"{error.Code}: {error.Message}";
    }
}

/// <summary>
/// The one decision — whether a piece of work may be done — that both authorization behaviours take,
/// so the unary behaviour and the streaming one cannot drift apart.
/// </summary>
internal static class AuthorizationDecision<TRequest>
{
    /// <summary>
    /// What the piece of work declares it takes — nothing at all where it declares nothing.
    /// </summary>
    private static readonly RequiresPermissionAttribute? Declared =
        typeof(TRequest).GetCustomAttribute<RequiresPermissionAttribute>(inherit: true);

    /// <summary>
    /// Whether the piece of work declares itself anonymous — work any caller may ask for.
    /// </summary>
    private static readonly bool IsAnonymousWork =
        typeof(TRequest).GetCustomAttribute<AnonymousWorkAttribute>(inherit: true) is not null;

    /// <summary>
    /// Whether the piece of work declares itself authenticated — work that needs somebody signed in
    /// although it declares no access it takes.
    /// </summary>
    private static readonly bool IsAuthenticatedWork =
        typeof(TRequest).GetCustomAttribute<AuthenticatedWorkAttribute>(inherit: true) is not null;

    /// <summary>
    /// Decides whether the piece of work may be done, failing with an
    /// <see cref="AuthorizationDeniedException"/> where it may not —
    /// what the application's boundary turns into the unsuccessful outcome.
    /// </summary>
    public static async Task DecideAsync(
        TRequest request,
        IExecutionContext execution,
        IOptionsMonitor<AuthorizationOptions> options,
        IEnumerable<IAuthorizationRule<TRequest>> rules,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        // This must stay first: system scopes skip everything below, including the rules, the
        // signed-in check and the declared permission.
        if (IsExempt(execution, logger))
        {
            return;
        }

        // This is resolved before any rule runs, so undeclared work or a missing sign-in is
        // refused without asking a rule. A null user means no declared permission is checked
        // below.
        var user = WhoeverTheWorkIsDecidedFor(execution, options, logger);

        // Rules run in the order they are enumerated, and the first failure refuses the work. With
        // no rules bound, nothing is refused here.
        foreach (var rule in rules)
        {
            var decision = await rule.DecideAsync(request, cancellationToken).ConfigureAwait(false);
            if (decision.IsFailure)
            {
                throw new AuthorizationDeniedException(decision.Error);
            }
        }

        // The user is null for anonymous work even when it also declares a permission, so that
        // permission is never checked.
        if (user is not null && Declared is { } declared && !declared.IsSatisfiedBy(user.Access))
        {
            throw new AuthorizationDeniedException(
                AuthorizationErrors.PermissionDeniedFor(declared.Missing(user.Access), declared.Matching));
        }
    }

    /// <summary>
    /// Whether the scope runs as the system — work some capability does — and is let through
    /// without any decision at all.
    /// </summary>
    private static bool IsExempt(IExecutionContext execution, ILogger logger)
    {
        if (!execution.IsSystem)
        {
            return false;
        }

        // This is a warning on every such request, because nothing at all was checked.
        logger.LogWarning(
            "{Request} was let through without being decided upon: the scope runs as the system for {SystemWork}.",
            typeof(TRequest).Name,
            execution.SystemWork);

        return true;
    }

    /// <summary>
    /// Whose access the declared permission is checked against — <c>null</c> where the work declares no
    /// permission and is let through anyway: because it is anonymous, because it only needs somebody
    /// signed in, or because the options let all undeclared work through.
    /// </summary>
    private static ICurrentUser? WhoeverTheWorkIsDecidedFor(
        IExecutionContext execution,
        IOptionsMonitor<AuthorizationOptions> options,
        ILogger logger)
    {
        // This comes before the look at Declared, so the anonymous declaration wins over a
        // RequiresPermission on the same type.
        if (IsAnonymousWork)
        {
            logger.LogInformation(
                "{Request} was let through with no access at all: it is declared as work anybody may ask for.",
                typeof(TRequest).Name);

            return null;
        }

        if (Declared is null)
        {
            // Work that takes no access and is not anonymous: declared authenticated work only needs
            // somebody signed in.
            if (IsAuthenticatedWork)
            {
                // This is called only for its refusal. The user is dropped because no permission
                // is checked against it.
                WhoeverIsSignedIn(execution);
                return null;
            }

            // It declares no access it takes, so it is refused — unless the options let work that
            // declares nothing through.
            return options.CurrentValue.Undeclared is UndeclaredWork.Deny
                ? throw new AuthorizationDeniedException(AuthorizationErrors.NoPermissionDeclared)
                : null;
        }

        // Work that declares a permission always needs somebody signed in, whatever the options
        // say.
        return WhoeverIsSignedIn(execution);
    }

    /// <summary>
    /// Whoever is signed in — failing where nobody is, which is the refusal of work that cannot be
    /// done without somebody to do it on behalf of.
    /// </summary>
    private static ICurrentUser WhoeverIsSignedIn(IExecutionContext execution)
    {
        var user = execution.User;
        return user.IsAuthenticated
            ? user
            : throw new AuthorizationDeniedException(AuthorizationErrors.NotAuthenticated);
    }
}
