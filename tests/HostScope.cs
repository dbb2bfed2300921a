using Jalronor.Sdk.Composition.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Tests;

/// <summary>
/// Plays the host: the services the library is composed into, and settings held in memory.
/// </summary>
internal sealed record HostScope(IServiceCollection Services, IConfiguration Configuration) : IJalronorCompositionScope
{
    public static HostScope Of(params (string Key, string? Value)[] settings)
        => new(
            new ServiceCollection(),
            new ConfigurationBuilder()
                .AddInMemoryCollection(settings.Select(setting => KeyValuePair.Create(setting.Key, setting.Value)))
                .Build());
}
