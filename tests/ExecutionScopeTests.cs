/*
 * Tests checking that the scoped ExecutionScope settles each part of the running work at most
 * once: user and tenant, system work, the entered tenant, the app, the named tenant of the work,
 * and cross-user work. Each test builds a fresh container with AddSecurity and resolves the scope
 * from a created service scope. ICurrentUser and ITenantContext, resolved from that same provider,
 * are checked to follow what was set on the scope. A second attempt to settle a part throws
 * ExecutionContextAlreadySetException. The exception is cross-user work, where later calls are
 * ignored.
 */
using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Execution;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Tests;

public sealed class ExecutionScopeTests
{
    private static IServiceProvider Composed()
    {
        var host = HostScope.Of();
        host.AddSecurity();

        return host.Services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    [Fact]
    public void The_scope_is_set_once_and_the_user_and_the_tenant_follow_it()
    {
        var services = Composed();
        var scope = services.GetRequiredService<ExecutionScope>();
        var tenant = new TenantId(Guid.NewGuid());
        var user = new AuthenticatedUser { Id = new UserId(Guid.NewGuid()), Access = Authorization.AccessGrant.Nothing };

        scope.Set(new ResolvedExecutionContext { User = user, Tenant = new ResolvedTenant { TenantId = tenant } });

        Assert.Equal(user.Id, services.GetRequiredService<ICurrentUser>().Id);
        Assert.Equal(tenant, services.GetRequiredService<ITenantContext>().TenantId);

        // After Set, switching to system work is refused. The message names the tenant in its
        // canonical form, and IsSystem stays false, so the failed call changes nothing.
        var again = Assert.Throws<ExecutionContextAlreadySetException>(() => scope.SetSystem("nightly"));
        Assert.Contains($"tenant '{tenant.ToCanonicalString()}'", again.Message);
        Assert.False(scope.IsSystem);
    }

    [Fact]
    public void A_tenant_is_entered_once_keeping_the_user_and_never_by_the_system()
    {
        var services = Composed();
        var scope = services.GetRequiredService<ExecutionScope>();
        // SignIn sets the scope with NoTenant, which is what leaves room for EnterTenant below.
        var user = Pipeline.SignIn(services);
        var tenant = new TenantId(Guid.NewGuid());
        TenantId? entered = null;
        scope.TenantEntered += id => entered = id;

        scope.EnterTenant(tenant);

        Assert.Equal(tenant, entered);
        Assert.Equal(tenant, services.GetRequiredService<ITenantContext>().TenantId);
        Assert.Equal(user.Id, scope.User.Id);
        // A second entry is refused even for a different tenant, so entering is not a switch.
        Assert.Throws<ExecutionContextAlreadySetException>(() => scope.EnterTenant(new TenantId(Guid.NewGuid())));

        // A fresh scope is needed because this one already holds a user; system work then rules
        // out entering any tenant.
        var system = Composed().GetRequiredService<ExecutionScope>();
        system.SetSystem("nightly");
        Assert.Equal("nightly", system.SystemWork);
        Assert.Throws<ExecutionContextAlreadySetException>(() => system.EnterTenant(tenant));
    }

    [Fact]
    public void The_app_and_its_tenant_are_settled_once_and_the_named_tenant_is_the_tenant_of_the_work()
    {
        var scope = Composed().GetRequiredService<ExecutionScope>();
        var own = new TenantId(Guid.NewGuid());
        var named = new TenantId(Guid.NewGuid());

        scope.WorkApp("notes", "host");
        // The second call is refused even though the home app is the same.
        Assert.Throws<ExecutionContextAlreadySetException>(() => scope.WorkApp("billing", "host"));

        scope.EnterTenant(own);
        // With no tenant named for the work, TenantOfTheWork falls back to the entered tenant. The
        // member is reached through IExecutionContext.
        Assert.Equal(own, ((IExecutionContext)scope).TenantOfTheWork);

        // A tenant built from Identifier.None is an argument error, not a repeat.
        Assert.Throws<ArgumentException>(() => scope.WorkTenant(new TenantId(Identifier.None)));
        scope.WorkTenant(named);
        Assert.Equal(named, ((IExecutionContext)scope).TenantOfTheWork);
        // Naming the same tenant again is still refused; repeats are not treated as a no-op.
        Assert.Throws<ExecutionContextAlreadySetException>(() => scope.WorkTenant(named));
    }

    [Fact]
    public void Working_across_users_is_recorded_once_for_the_first_work()
    {
        var scope = Composed().GetRequiredService<ExecutionScope>();
        var crossed = new List<string>();
        scope.UsersCrossed += crossed.Add;

        scope.WorkAcrossUsers("invitations");
        // The second purpose is ignored without an exception, so only the first raises
        // UsersCrossed.
        scope.WorkAcrossUsers("reminders");

        Assert.Equal(["invitations"], crossed);
        Assert.Equal("invitations", scope.CrossesUsersFor);
        // A blank purpose is refused even after one is recorded, so the argument check is not
        // hidden by the once-only rule.
        Assert.Throws<ArgumentException>(() => scope.WorkAcrossUsers(" "));
    }
}
