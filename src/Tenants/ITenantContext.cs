using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Security.Tenants;

/// <summary>
/// The single tenant a scope is delimited to.
/// </summary>
public interface ITenantContext
{
    /// <summary>
    /// The tenant the scope is delimited to.
    /// </summary>
    TenantId? TenantId { get; }

    /// <summary>
    /// Whether the scope is delimited to a tenant.
    /// </summary>
    bool HasTenant { get; }
}
