using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Tenants;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// What was already decided when somebody tried to decide it again.
/// </summary>
/// <remarks>
/// Carries the context that won, so the message names what the scope was already set to rather than a bare "Context already set".
/// </remarks>
public sealed class ExecutionContextAlreadySetException : Exception
{
    /// <summary>For the context that won.</summary>
    /// <param name="current">The context the scope was already set to.</param>
    public ExecutionContextAlreadySetException(IExecutionContext current) : base(BuildMessage(current))
        => Current = current;

    /// <summary>The context that won, for whoever catches this and wants to report what it was, without re-reading the scope.</summary>
    public IExecutionContext Current { get; }

    /// <summary>Says which context was set, in the words the operator reads it in: the system with its work, a tenant or no tenant.</summary>
    private static string BuildMessage(IExecutionContext current)
    {
        // This runs inside the base constructor call, before Current is assigned, so a null
        // context is refused here.
        ArgumentNullException.ThrowIfNull(current);

        // The system case is matched first, then a context with a tenant. For example, the message
        // says "already set to tenant '<id>'".
        return $"The execution context of this scope was already set to {Describe(current)}: a scope is resolved once, by the border that opened it.";
    }

    /// <summary>What one context is, named rather than dumped.</summary>
    /// <param name="current">The context that won.</param>
    private static string Describe(IExecutionContext current) => current switch
    {
        SystemExecutionContext system => $"the system context '{system.Name}'",
        { Tenant: { HasTenant: true } } => $"tenant '{current.Tenant.TenantId}'",
        _ => "no tenant",
    };
}
