using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// What the scope is, where nothing has been said of it yet: an anonymous visitor of no tenant, under a freshly minted
/// correlation id.
/// </summary>
public sealed class EmptyExecutionContext : IExecutionContext
{
    /// <inheritdoc />
    public ICurrentUser User => AnonymousUser.Instance;

    /// <inheritdoc />
    public ITenantContext Tenant => NoTenant.Instance;

    /// <inheritdoc />
    public SessionId? SessionId => null;

    /// <inheritdoc />
    public string CorrelationId { get; } = Execution.CorrelationId.New();

    /// <inheritdoc />
    public bool IsSystem => false;

    /// <inheritdoc />
    public string? SystemWork => null;
}
