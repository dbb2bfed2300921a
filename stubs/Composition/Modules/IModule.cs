// Stands in for the package Jalronor.Sdk.Composition.Modules, which no registry serves.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Composition.Modules;

/// <summary>
/// A part of the SDK a host composes, which registers its own services.
/// </summary>
public interface IModule
{
    string Name { get; }

    /// <summary>The names of the modules this one is composed after.</summary>
    IReadOnlyCollection<string> DependsOn { get; }

    void ConfigureServices(IServiceCollection services, IConfiguration configuration);
}
