// Stands in for the package Jalronor.Sdk.Composition.DependencyInjection, which no registry serves.
namespace Jalronor.Sdk.Composition.DependencyInjection;

/// <summary>
/// Which options type each section of the settings is read into, for all the modules of one host.
/// </summary>
public sealed class AppSettingsCatalog
{
    private readonly Dictionary<string, Type> _sections = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Records that <paramref name="section"/> is read into <typeparamref name="TOptions"/>.
    /// </summary>
    public void Define<TOptions>(string section)
        where TOptions : class
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(section);

        // Configuration keys ignore case, so the catalog does too.
        _sections[section] = typeof(TOptions);
    }
}
