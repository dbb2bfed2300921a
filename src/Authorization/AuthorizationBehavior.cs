/*
 * Runs in front of a command or query as a pipeline behavior. It awaits the authorization
 * decision, built from the execution context, the authorization options monitor and every rule
 * registered for the request type, and only then hands on to the next step.
 */
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Security.Execution;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Stands in front of every command and every query, and lets one through only once the authorization decision for
/// it has been made.
/// </summary>
public sealed class AuthorizationBehavior<TRequest, TResponse>(
    IExecutionContext execution,
    IOptionsMonitor<AuthorizationOptions> options,
    IEnumerable<IAuthorizationRule<TRequest>> rules,
    ILogger<AuthorizationBehavior<TRequest, TResponse>> logger)
    : IPipelineBehavior<TRequest, TResponse>
{
    /// <summary>
    /// Each dependency is null-checked at construction, so a missing registration fails when the
    /// behavior is resolved rather than partway through a request.
    /// </summary>
    private readonly IExecutionContext _execution = execution ?? throw new ArgumentNullException(nameof(execution));
    private readonly IOptionsMonitor<AuthorizationOptions> _options = options ?? throw new ArgumentNullException(nameof(options));
    private readonly IEnumerable<IAuthorizationRule<TRequest>> _rules = rules ?? throw new ArgumentNullException(nameof(rules));
    private readonly ILogger<AuthorizationBehavior<TRequest, TResponse>> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public async Task<TResponse> HandleAsync(
        TRequest request,
        RequestHandlerDelegate<TResponse> next,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(next);

        // next() is called unconditionally once this returns, so the decision can only stop a
        // request by throwing.
        await AuthorizationDecision<TRequest>.DecideAsync(request, _execution, _options, _rules, _logger,
            cancellationToken);

        return await next();
    }
}
