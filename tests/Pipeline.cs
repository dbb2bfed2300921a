using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.Execution;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Tenants;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Tests;

/// <summary>
/// Plays the mediator: runs a request through the behaviors the services resolve, with the handler last.
/// </summary>
internal static class Pipeline
{
    public static Task<string> Run<TRequest>(IServiceProvider services, TRequest request, Action? handled = null)
    {
        RequestHandlerDelegate<string> next = () =>
        {
            handled?.Invoke();
            return Task.FromResult("done");
        };

        foreach (var behavior in services.GetServices<IPipelineBehavior<TRequest, string>>().Reverse())
        {
            var inner = next;
            next = () => behavior.HandleAsync(request, inner, CancellationToken.None);
        }

        return next();
    }

    /// <summary>
    /// Runs the request, which has to be refused before its handler runs.
    /// </summary>
    public static async Task<Domain.Error> Refused<TRequest>(IServiceProvider services, TRequest request)
    {
        var ran = false;
        var denied = await Assert.ThrowsAsync<AuthorizationDeniedException>(() => Run(services, request, () => ran = true));

        Assert.False(ran);
        return denied.Error;
    }

    /// <summary>
    /// Sets the scope to a signed-in user holding <paramref name="accesses"/>, whose address is not verified.
    /// </summary>
    public static AuthenticatedUser SignIn(IServiceProvider services, params string[] accesses)
        => SignIn(services, emailVerified: false, accesses);

    /// <summary>
    /// Sets the scope to a signed-in user holding <paramref name="accesses"/>.
    /// </summary>
    public static AuthenticatedUser SignIn(IServiceProvider services, bool emailVerified, params string[] accesses)
    {
        var user = new AuthenticatedUser
        {
            Id = new UserId(Guid.NewGuid()),
            Access = AccessGrant.Of(accesses.Select(access => Access.Parse(access))),
            IsEmailVerified = emailVerified,
        };

        services.GetRequiredService<ExecutionScope>().Set(new ResolvedExecutionContext { User = user, Tenant = NoTenant.Instance });

        return user;
    }
}
