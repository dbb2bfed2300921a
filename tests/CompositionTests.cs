/*
 * Checks what composing security registers: one ExecutionScope per DI scope, served also as
 * IExecutionContext and read through ICurrentUser and ITenantContext. Only once Authorizing is
 * declared do the authorization behaviors appear, ahead of the application's own in both the
 * request and the streaming pipelines.
 */
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Execution;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Tests;

public sealed class CompositionTests
{
    /// <summary>
    /// Anonymous work, so the order of the behaviors can be checked without signing anybody in.
    /// </summary>
    [AnonymousWork]
    public sealed record Ping;

    [Fact]
    public void Composing_gives_one_execution_scope_per_di_scope_behind_the_context_the_user_and_the_tenant()
    {
        var host = HostScope.Of();
        host.AddSecurity();

        using var provider = host.Services.BuildServiceProvider();
        using var first = provider.CreateScope();
        using var second = provider.CreateScope();

        var scope = first.ServiceProvider.GetRequiredService<ExecutionScope>();
        // The context interface resolves to the very same scope object, so what is set on one is
        // read through the other.
        Assert.Same(scope, first.ServiceProvider.GetRequiredService<IExecutionContext>());
        Assert.NotSame(scope, second.ServiceProvider.GetRequiredService<ExecutionScope>());

        var user = Pipeline.SignIn(first.ServiceProvider);
        Assert.Equal(user.Id, first.ServiceProvider.GetRequiredService<ICurrentUser>().Id);
        // The sign-in lands in the first scope only; the second stays anonymous, and signing in
        // sets no tenant.
        Assert.False(second.ServiceProvider.GetRequiredService<ICurrentUser>().IsAuthenticated);
        Assert.False(first.ServiceProvider.GetRequiredService<ITenantContext>().HasTenant);

        // Without Authorizing, nothing stands in front of the work.
        Assert.Empty(first.ServiceProvider.GetServices<IPipelineBehavior<Ping, string>>());
    }

    [Fact]
    public void Authorizing_puts_the_behaviors_first_in_both_pipelines_once_however_often_declared()
    {
        var host = HostScope.Of();
        // The application's pass-through behaviors are registered before security, so the order
        // asserted below shows the authorization behaviors placed ahead of them.
        host.Services.AddTransient(typeof(IPipelineBehavior<,>), typeof(Passing<,>));
        host.Services.AddTransient(typeof(IStreamPipelineBehavior<,>), typeof(Passing<,>));

        // Declaring Authorizing twice must still leave a single authorization behavior in each
        // pipeline.
        host.AddSecurity(composition => composition.Authorizing()).AddSecurity(composition => composition.Authorizing());

        using var provider = host.Services.BuildServiceProvider();
        using var scope = provider.CreateScope();

        Assert.Collection(
            scope.ServiceProvider.GetServices<IPipelineBehavior<Ping, string>>(),
            behavior => Assert.IsType<AuthorizationBehavior<Ping, string>>(behavior),
            behavior => Assert.IsType<Passing<Ping, string>>(behavior));
        Assert.Collection(
            scope.ServiceProvider.GetServices<IStreamPipelineBehavior<Ping, string>>(),
            behavior => Assert.IsType<AuthorizationStreamBehavior<Ping, string>>(behavior),
            behavior => Assert.IsType<Passing<Ping, string>>(behavior));
    }

    /// <summary>A behavior of the application's, registered before the library is composed.</summary>
    private sealed class Passing<TRequest, TItem> : IPipelineBehavior<TRequest, TItem>, IStreamPipelineBehavior<TRequest, TItem>
    {
        /// <summary>
        /// Passes straight to the next step, so it only marks a position in the order.
        /// </summary>
        public Task<TItem> HandleAsync(TRequest request, RequestHandlerDelegate<TItem> next, CancellationToken cancellationToken)
            => next();

        public IAsyncEnumerable<TItem> Handle(TRequest request, StreamHandlerDelegate<TItem> next, CancellationToken cancellationToken)
            => next();
    }
}
