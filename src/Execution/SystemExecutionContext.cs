using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// The context of no one at all - a background task, a scheduled job, a message consumer, anywhere there is no
/// incoming web request to have carried a token.
/// </summary>
/// <remarks>
/// Every instance gets its own <see cref="CorrelationId"/>: that is the value that ties the entries one turn of the
/// work made together, so one message or one run can be told from the next.
/// </remarks>
public sealed class SystemExecutionContext : IExecutionContext
{
    /// <summary>
    /// The empty string only satisfies non-null until the required Name init runs, and that init
    /// refuses a blank name.
    /// </summary>
    private readonly string _name = string.Empty;

    public SystemExecutionContext()
    {
        // Assigned in the constructor and get-only, so no initializer can overwrite or share it
        // between runs.
        CorrelationId = Execution.CorrelationId.New();
    }

    public required string Name
    {
        get => _name;

        init
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            _name = value;
        }
    }

    /// <summary>
    /// User, Tenant and SessionId are fixed. System work never acts as a person, inside a tenant or
    /// in a session, whatever an initializer tries.
    /// </summary>
    public ICurrentUser User => AnonymousUser.Instance;

    public ITenantContext Tenant => NoTenant.Instance;

    public SessionId? SessionId => null;

    public string CorrelationId { get; }

    public bool IsSystem => true;

    /// <summary>
    /// Never blank, because the Name setter refuses blank values.
    /// </summary>
    public string? SystemWork => Name;
}
