using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;
using Jalronor.Sdk.Security.Telemetry;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// The answer every consumer of the SDK receives when it asks who is working and under what.
/// </summary>
/// <remarks>
/// One instance serves a whole unit of work. The context is set once, by the border that opened the scope; the tenant is
/// decided apart, inside <see cref="EnterTenant"/>.
/// </remarks>
public sealed class ExecutionScope : IExecutionContext
{
    /// <summary>Where the scope tells what it settled, so its decisions are auditable.</summary>
    private readonly ILogger<ExecutionScope> _logger;

    /// <summary>Whether somebody already decided, which is what the second try is refused through.</summary>
    private bool _isSet;

    /// <summary>
    /// For the one it is.
    /// </summary>
    /// <param name="logger">Where the scope tells what it settled.</param>
    public ExecutionScope(ILogger<ExecutionScope> logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        _logger = logger;
    }

    /// <summary>The code of the app whose work the scope does, which the border that carries one settles once and nothing settles again.</summary>
    public string? App { get; private set; }

    /// <summary>The code of the host the scope works in, reported beside <see cref="App"/>.</summary>
    public string? HomeApp { get; private set; }

    /// <summary>The tenant of <see cref="App"/>, which the scope was given once the request named it.</summary>
    public TenantId? TenantOfTheAppWorked { get; private set; }

    /// <summary>The person whose work this is, or the visitor of no one, never <see langword="null"/>.</summary>
    public ICurrentUser User => Current.User;

    /// <summary>The authentication session the work comes from, where it comes from one.</summary>
    public SessionId? SessionId => Current.SessionId;

    /// <summary>The correlation id of the work.</summary>
    public string CorrelationId => Current.CorrelationId;

    /// <summary>Whether the work is the system's.</summary>
    public bool IsSystem => Current.IsSystem;

    /// <summary>What the system is doing, where it is doing something.</summary>
    public string? SystemWork => Current.SystemWork;

    /// <summary>The tenant the work is done in, never <see langword="null"/>.</summary>
    public ITenantContext Tenant => Current.Tenant;

    /// <summary>What the scope is, as the border that settled it or the tenant the work entered said so.</summary>
    public IExecutionContext Current { get; private set; } = new EmptyExecutionContext();

    /// <summary>Raised when the work entered a tenant its own work settled.</summary>
    public event Action<TenantId>? TenantEntered;

    /// <summary>Raised the first time the scope works across users, with what the work is.</summary>
    public event Action<string>? UsersCrossed;

    /// <summary>What the scope works across users for, once somebody asked it to, or <see langword="null"/>.</summary>
    public string? CrossesUsersFor { get; private set; }

    /// <summary>Adopts what a border already settled, once.</summary>
    /// <param name="context">What the border says.</param>
    /// <exception cref="ExecutionContextAlreadySetException">Somebody already decided.</exception>
    public void Set(IExecutionContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The flag is the guard, not Current, because Current already holds an
        // EmptyExecutionContext before anything is set.
        if (_isSet)
        {
            throw new ExecutionContextAlreadySetException(Current);
        }

        Current = context;
        _isSet = true;
        // Telemetry is told only after the context is adopted. A refused second call therefore
        // leaves both the scope and telemetry as they were.
        ExecutionTelemetry.Carry(context);
    }

    /// <summary>Settles which app the work is done for. The first call wins, and a second is refused.</summary>
    /// <param name="app">The app whose tenant the work binds to.</param>
    /// <param name="homeApp">The host the scope works in, which is <paramref name="app"/> where the work is an app's own.</param>
    /// <exception cref="ExecutionContextAlreadySetException">Somebody already decided.</exception>
    public void WorkApp(string app, string homeApp)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(app);
        ArgumentException.ThrowIfNullOrWhiteSpace(homeApp);

        // App is the once guard, separate from _isSet. The exception still reports Current, which
        // says nothing about the app.
        if (App is not null)
        {
            throw new ExecutionContextAlreadySetException(Current);
        }

        App = app;
        HomeApp = homeApp;
        // Telemetry gets both codes only once both are assigned.
        ExecutionTelemetry.CarryApp(app, homeApp);
    }

    /// <summary>Settles the tenant of the <see cref="App"/> the work is done for, which the request named.</summary>
    /// <param name="tenantId">The tenant of that app.</param>
    /// <exception cref="ArgumentException">The work names no tenant at all, so it has nothing to work under.</exception>
    /// <exception cref="ExecutionContextAlreadySetException">It was already settled.</exception>
    public void WorkTenant(TenantId tenantId)
    {
        // Refused before the once check, so an empty tenant is never recorded as settled.
        if (tenantId == Identifier.None)
        {
            throw new ArgumentException("The tenant of the app worked names no tenant at all, and there would be nothing to work under.", nameof(tenantId));
        }

        // A second call throws even when it names the same tenant.
        if (TenantOfTheAppWorked is not null)
        {
            throw new ExecutionContextAlreadySetException(Current);
        }

        TenantOfTheAppWorked = tenantId;
        _logger.LogInformation(
            "The scope works the tenant {TenantId} of the app it entered, which the request named.",
            tenantId.ToCanonicalString());
    }

    /// <summary>Enters the tenant the work's own work settled.</summary>
    /// <param name="tenantId">The tenant the work entered, which this decides and nothing decides again.</param>
    /// <exception cref="ExecutionContextAlreadySetException">The scope is the system's or has entered a tenant already.</exception>
    public void EnterTenant(TenantId tenantId)
    {
        // Built from Current before it is replaced, so the user, session and correlation id carry
        // over into the entered context.
        var context = new EnteredExecutionContext(Current, tenantId);

        // Refused for the system or after a tenant was entered. A context adopted through Set that
        // has no tenant may still be entered.
        if (Current.IsSystem || Current.Tenant.HasTenant)
        {
            throw new ExecutionContextAlreadySetException(Current);
        }

        Current = context;
        // Setting the flag here means a later Set is refused once a tenant was entered.
        _isSet = true;
        ExecutionTelemetry.Carry(Current);

        // The scope is already entered when handlers run, so a handler that throws leaves it
        // entered and unlogged.
        TenantEntered?.Invoke(tenantId);
        _logger.LogInformation(
            "The scope entered the tenant {TenantId}, which its own work settled, and writes under it from here on.",
            tenantId.ToCanonicalString());
    }

    /// <summary>Records that the work reaches every user of the tenant, at most once.</summary>
    /// <param name="work">What the work is, for the line that reports it.</param>
    /// <exception cref="ArgumentException">The work names nothing.</exception>
    public void WorkAcrossUsers(string work)
    {
        // A blank work is refused even after the first work was recorded.
        ArgumentException.ThrowIfNullOrWhiteSpace(work);

        // Later calls return quietly. The first work is kept, and neither the event nor the log
        // repeats.
        if (CrossesUsersFor is not null)
        {
            return;
        }

        CrossesUsersFor = work;
        UsersCrossed?.Invoke(work);
        _logger.LogInformation(
            "The scope reaches every person of its tenant for {CrossesUsersFor}, which is work of the SDK that runs before anybody is signed in. The tenant of the scope still bounds it.",
            work);
    }

    /// <summary>Marks the scope as the system's own work.</summary>
    /// <param name="name">What the system is doing, in a name stable enough to be read without the code.</param>
    /// <exception cref="ArgumentException"><paramref name="name"/> names nothing.</exception>
    /// <exception cref="ExecutionContextAlreadySetException">Somebody already decided.</exception>
    public void SetSystem(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        // Set throws if the scope was already decided, so the line below is written only when the
        // system context was adopted.
        Set(new SystemExecutionContext
        {
            Name = name,
        });

        _logger.LogInformation(
            "The scope runs as the system, with no tenant, for {SystemWork}.",
            name);
    }
}
