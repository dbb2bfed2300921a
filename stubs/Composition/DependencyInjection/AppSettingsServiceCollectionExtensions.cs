// Stands in for the package Jalronor.Sdk.Composition.DependencyInjection, which no registry serves.
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Composition.DependencyInjection;

/// <summary>
/// Lets a module say which sections of the settings it reads.
/// </summary>
public static class AppSettingsServiceCollectionExtensions
{
    /// <summary>
    /// Hands <paramref name="configure"/> the one catalog the services keep, adding it the first time.
    /// </summary>
    public static IServiceCollection AddAppSettings(this IServiceCollection services, Action<AppSettingsCatalog> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        var catalog = services
            .Where(service => service.ServiceType == typeof(AppSettingsCatalog))
            .Select(service => service.ImplementationInstance)
            .OfType<AppSettingsCatalog>()
            .FirstOrDefault();

        if (catalog is null)
        {
            catalog = new AppSettingsCatalog();
            services.AddSingleton(catalog);
        }

        configure(catalog);

        return services;
    }
}
