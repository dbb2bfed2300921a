using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// The context of a human's or an application's work - resolved, for a web request, by a filter that read the
/// token on the incoming message.
/// </summary>
/// <remarks>
/// <see cref="SessionId"/> and <see cref="CorrelationId"/> are init properties a filter fills in once it has them;
/// a context that is given no correlation id carries a fresh one.
/// </remarks>
public sealed class ResolvedExecutionContext : IExecutionContext
{
    /// <summary>
    /// Every instance draws a fresh id here, and the init setter below replaces it. Setting
    /// CorrelationId is therefore optional, and a blank value is refused rather than stored.
    /// </summary>
    private readonly string _correlationId = Execution.CorrelationId.New();

    /// <summary>
    /// An unset User is the anonymous user rather than null, so readers never have to null-check
    /// it.
    /// </summary>
    public ICurrentUser User { get; init; } = AnonymousUser.Instance;

    public required ITenantContext Tenant { get; init; }

    public SessionId? SessionId { get; init; }

    public string CorrelationId
    {
        get => _correlationId;

        init
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            _correlationId = value;
        }
    }

    /// <summary>
    /// A resolved context is never system work; only SystemExecutionContext answers true.
    /// </summary>
    public bool IsSystem => false;

    public string? SystemWork => null;
}
