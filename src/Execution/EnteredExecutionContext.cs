using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// What the scope is once it entered a tenant its own work settled.
/// </summary>
/// <remarks>
/// Everything of the user and the correlation id is delegated to what was set before, so only the tenant of it is new.
/// </remarks>
internal sealed class EnteredExecutionContext : IExecutionContext
{
    /// <summary>What the scope was set to, to which everything but the tenant is delegated.</summary>
    private readonly IExecutionContext _resolved;

    /// <summary>
    /// For the one it is.
    /// </summary>
    /// <param name="resolved">What the scope was entered over.</param>
    /// <param name="tenantId">The tenant it was entered for.</param>
    public EnteredExecutionContext(IExecutionContext resolved, TenantId tenantId)
    {
        ArgumentNullException.ThrowIfNull(resolved);

        // The user, the session and the correlation id are read through the earlier context every
        // time. Only the tenant is fixed here.
        _resolved = resolved;
        // The tenant id is not checked for empty here.
        Tenant = new ResolvedTenant { TenantId = tenantId };
    }

    /// <inheritdoc />
    public ICurrentUser User => _resolved.User;

    /// <inheritdoc />
    public ITenantContext Tenant { get; }

    /// <inheritdoc />
    public SessionId? SessionId => _resolved.SessionId;

    /// <inheritdoc />
    public string CorrelationId => _resolved.CorrelationId;

    /// <inheritdoc />
    public bool IsSystem => false;

    /// <inheritdoc />
    public string? SystemWork => null;
}
