/*
 * Adds the security module to a composition scope, with or without a configuration callback, and
 * returns the same scope so calls can be chained.
 */
using Jalronor.Sdk.Composition.DependencyInjection;
using Jalronor.Sdk.Composition.Modules;
using Jalronor.Sdk.Security.Modules;

namespace Jalronor.Sdk.Security.DependencyInjection;

/// <summary>
/// Lets a composition scope declare the security module.
/// </summary>
public static class JalronorCompositionScopeExtensions
{
    /// <summary>
    /// Passes a callback that does nothing, so both forms go through ModuleComposition.Declare.
    /// </summary>
    public static TScope AddSecurity<TScope>(this TScope scope)
        where TScope : IJalronorCompositionScope => scope.AddSecurity(_ => { });

    public static TScope AddSecurity<TScope>(this TScope scope, Action<SecurityComposition> configure)
        where TScope : IJalronorCompositionScope
    {
        ModuleComposition.Declare(scope, configure);

        return scope;
    }
}
