using Jalronor.Sdk.Composition.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Example;

/// <summary>
/// The host's part: the services the library is composed into, and the configuration they read.
/// </summary>
internal sealed record ExampleHost(IServiceCollection Services, IConfiguration Configuration) : IJalronorCompositionScope;
