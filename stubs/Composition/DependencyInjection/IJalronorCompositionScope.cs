// Stands in for the package Jalronor.Sdk.Composition.DependencyInjection, which no registry serves.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Composition.DependencyInjection;

/// <summary>
/// What a host composes its modules into: the services it will build and the configuration they read.
/// </summary>
public interface IJalronorCompositionScope
{
    IServiceCollection Services { get; }

    IConfiguration Configuration { get; }
}
