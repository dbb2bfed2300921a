using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// The SDK's answer to four questions asked everywhere: who is working, which tenant the work happens on, how that was decided and
/// which request it is part of.
/// </summary>
public interface IExecutionContext
{
    /// <summary>The person the work is done on behalf of, or the visitor of no one, never <see langword="null"/>.</summary>
    ICurrentUser User { get; }

    /// <summary>
    /// The one tenant the work happens on, or a scope of no tenant, never <see langword="null"/>.
    /// </summary>
    ITenantContext Tenant { get; }

    /// <summary>The authentication session the work comes from, where it comes from one.</summary>
    SessionId? SessionId { get; }

    /// <summary>Correlates what the system does with the same request everywhere it does. Never <see langword="null"/>.</summary>
    string CorrelationId { get; }

    /// <summary>Whether the system is doing the work on its own rather than answering somebody's.</summary>
    bool IsSystem { get; }

    /// <summary>What the system is doing, where it is doing something.</summary>
    string? SystemWork { get; }

    /// <summary>The code of the app whose work this is, where the work is an app's own.</summary>
    string? App => null;

    /// <summary>The code of the host the work runs in.</summary>
    string? HomeApp => null;

    /// <summary>The tenant of <see cref="App"/> read from what the request named.</summary>
    TenantId? TenantOfTheAppWorked => null;

    /// <summary>The tenant the work is done in: the one the request named, else the scope's own, else none.</summary>
    TenantId? TenantOfTheWork => TenantOfTheAppWorked ?? (Tenant.HasTenant ? Tenant.TenantId : null);
}
