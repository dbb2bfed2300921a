using Jalronor.Sdk.Composition.Modules;
using Jalronor.Sdk.Security.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Modules;

/// <summary>
/// The SDK's foundation of identity, registered as a module like any other module of the SDK.
/// </summary>
internal sealed class SecurityModule : IModule
{
    /// <inheritdoc/>
    public string Name => "Security";

    /// <inheritdoc/>
    public IReadOnlyCollection<string> DependsOn => [];

    /// <summary>Whether the SDK's own authorizers are registered too.</summary>
    public bool Authorizes { get; init; }

    /// <inheritdoc/>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // The security services are registered whether or not authorization is. Authorization
        // alone reads configuration.
        services.AddSecurity();

        if (Authorizes)
        {
            services.AddJalronorAuthorization(configuration);
        }
    }
}
