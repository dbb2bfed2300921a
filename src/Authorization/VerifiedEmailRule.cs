using System.Reflection;

using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Security.Execution;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Refuses work declared with <see cref="RequiresVerifiedEmailAttribute"/> to a user whose e-mail address has not been
/// verified, unless the application's <see cref="WorkWithoutAProvenAddress"/> covers it.
/// </summary>
internal sealed class VerifiedEmailRule<TRequest> : IAuthorizationRule<TRequest>
{
    /// <summary>
    /// Whether the piece of work declares that it needs a proven address, on itself or on a type it derives from.
    /// </summary>
    private static readonly bool RequiresVerifiedEmail =
        typeof(TRequest).GetCustomAttribute<RequiresVerifiedEmailAttribute>(inherit: true) is not null;

    private readonly IExecutionContext _execution;
    private readonly WorkWithoutAProvenAddress? _covered;

    /// <param name="execution">The scope whose user the decision is taken for.</param>
    /// <param name="covered">What the application let through without a proven address, where it registered any.</param>
    public VerifiedEmailRule(IExecutionContext execution, WorkWithoutAProvenAddress? covered = null)
    {
        ArgumentNullException.ThrowIfNull(execution);

        _execution = execution;
        _covered = covered;
    }

    public Task<Result> DecideAsync(TRequest request, CancellationToken cancellationToken)
    {
        // Covers is asked of the type the work is, so covering a derived type lets it through even where the
        // declaration comes from its base.
        var refused = RequiresVerifiedEmail
            && !_execution.User.IsEmailVerified
            && _covered?.Covers(typeof(TRequest)) is not true;

        return Task.FromResult(refused ? Result.Failure(AuthorizationErrors.EmailNotVerified) : Result.Success());
    }
}
