using System.Runtime.CompilerServices;

using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Security.Execution;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Puts the decision of whether a streaming query may be asked for — the
/// <see cref="RequiresPermissionAttribute"/>s it declares against what the user is allowed, and every
/// <see cref="IAuthorizationRule{TRequest}"/> bound for it — before any handler runs, so a query
/// that may not be asked for runs nothing.
/// </summary>
/// <remarks>
/// Registered to wrap only streaming work (<see cref="IStreamQuery{TItem}"/>), whose items are of type
/// <typeparamref name="TItem"/>; a refusal is thrown before the first item is asked for.
/// </remarks>
public sealed class AuthorizationStreamBehavior<TRequest, TItem> : IStreamPipelineBehavior<TRequest, TItem>
{
    private readonly IExecutionContext _execution;
    private readonly IOptionsMonitor<AuthorizationOptions> _options;
    private readonly IEnumerable<IAuthorizationRule<TRequest>> _rules;
    private readonly ILogger<AuthorizationStreamBehavior<TRequest, TItem>> _logger;

    public AuthorizationStreamBehavior(
        IExecutionContext execution,
        IOptionsMonitor<AuthorizationOptions> options,
        IEnumerable<IAuthorizationRule<TRequest>> rules,
        ILogger<AuthorizationStreamBehavior<TRequest, TItem>> logger)
    {
        ArgumentNullException.ThrowIfNull(execution);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(rules);
        ArgumentNullException.ThrowIfNull(logger);

        _execution = execution;
        _options = options;
        _rules = rules;
        _logger = logger;
    }

    public IAsyncEnumerable<TItem> Handle(
        TRequest request,
        StreamHandlerDelegate<TItem> next,
        CancellationToken cancellationToken)
    {
        // This is the only eager check. Everything in the iterator below runs only once the stream
        // is enumerated.
        ArgumentNullException.ThrowIfNull(next);

        // The decision runs on the first MoveNextAsync, not here. A refusal surfaces from
        // enumeration, and a stream nobody enumerates is never decided.
        return DecidedAsync(request, next, cancellationToken);
    }

    /// <summary>
    /// EnumeratorCancellation joins a token the consumer passes to WithCancellation with the one
    /// given to Handle.
    /// </summary>
    private async IAsyncEnumerable<TItem> DecidedAsync(
        TRequest request,
        StreamHandlerDelegate<TItem> next,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // A refusal throws before the rest of the pipeline has run.
        await AuthorizationDecision<TRequest>.DecideAsync(
            request,
            _execution,
            _options,
            _rules,
            _logger,
            cancellationToken).ConfigureAwait(false);

        // next is invoked only after the decision has passed, so a refused query never starts its
        // handler. The same token reaches the handler's enumeration.
        await foreach (var item in next().WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            yield return item;
        }
    }
}
