// Stands in for the package Jalronor.Sdk.Composition.Modules, which no registry serves.
using Jalronor.Sdk.Composition.DependencyInjection;

namespace Jalronor.Sdk.Composition.Modules;

/// <summary>
/// What a host opts into a module with, before the module itself is created.
/// </summary>
public abstract class ModuleComposition
{
    /// <summary>The name the module is composed under.</summary>
    public abstract string HostName { get; }

    /// <summary>
    /// The module, as this composition was configured.
    /// </summary>
    protected abstract IModule CreateModule();

    /// <summary>
    /// Configures a new <typeparamref name="TComposition"/>, creates its module and has it register its services in the
    /// scope, with the scope's configuration.
    /// </summary>
    public static void Declare<TComposition>(IJalronorCompositionScope scope, Action<TComposition> configure)
        where TComposition : ModuleComposition, new()
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(configure);

        var composition = new TComposition();
        configure(composition);

        composition.CreateModule().ConfigureServices(scope.Services, scope.Configuration);
    }
}
