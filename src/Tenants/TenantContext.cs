using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Execution;

namespace Jalronor.Sdk.Security.Tenants;

/// <summary>
/// No tenant known, for an execution that runs on no one's behalf.
/// </summary>
public sealed class NoTenant : ITenantContext
{
    public static readonly NoTenant Instance = new();

    private NoTenant() { }

    public TenantId? TenantId => null;

    public bool HasTenant => false;
}

/// <summary>
/// A tenant known, because the work names whose it belongs to.
/// </summary>
public sealed class ResolvedTenant : ITenantContext
{
    /// <exception cref="ArgumentException">Empty: that is <see cref="NoTenant"/>'s case, not this one's.</exception>
    public required TenantId TenantId
    {
        get;
        init
        {
            // An empty id would read as "no tenant" while HasTenant says true, so it is refused
            // here at construction.
            if (value.IsEmpty)
            {
                throw new ArgumentException("A resolved tenant carries the tenant the work belongs to, and this one names none.", nameof(value));
            }

            field = value;
        }
    }

    /// <summary>
    /// The explicit interface form widens the id to nullable. Through this type it is never null.
    /// </summary>
    TenantId? ITenantContext.TenantId => TenantId;

    public bool HasTenant => true;
}

/// <summary>
/// The tenant of the execution an ambient scope reads as current.
/// </summary>
public sealed class ScopedTenantContext : ITenantContext
{
    private readonly ExecutionScope _scope;

    public ScopedTenantContext(ExecutionScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);

        _scope = scope;
    }

    /// <summary>
    /// Read on every access, never cached, so the same instance follows whichever execution the
    /// scope reports as current.
    /// </summary>
    public TenantId? TenantId => _scope.Current.Tenant.TenantId;

    public bool HasTenant => _scope.Current.Tenant.HasTenant;
}

/// <summary>
/// The tenant that names the platform itself as the owner of what it records.
/// </summary>
public static class SystemTenant
{
    /// <summary>
    /// A fixed, well-known id, so records written by the platform share one owner across every
    /// deployment.
    /// </summary>
    public static readonly TenantId Id = Identifier.Parse<TenantId>("00000000-0000-0000-0000-000000000001");
}
