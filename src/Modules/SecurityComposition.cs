using Jalronor.Sdk.Composition.Modules;

namespace Jalronor.Sdk.Security.Modules;

/// <summary>
/// What a process opted into the foundation of identity with.
/// </summary>
public sealed class SecurityComposition : ModuleComposition
{
    /// <summary>Whether the SDK's own authorizers are registered too.</summary>
    private bool _authorizes;

    /// <inheritdoc/>
    public override string HostName => "Security";

    /// <summary>
    /// Registers the SDK's own authorizers as well.
    /// </summary>
    /// <returns>This composition.</returns>
    public SecurityComposition Authorizing()
    {
        // Only a flag is set here. CreateModule reads it, so this must be called before the module
        // is created.
        _authorizes = true;

        return this;
    }

    /// <inheritdoc/>
    protected override IModule CreateModule() => new SecurityModule { Authorizes = _authorizes };
}
