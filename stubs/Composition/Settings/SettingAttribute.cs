// Stands in for the package Jalronor.Sdk.Composition.Settings, which no registry serves.
namespace Jalronor.Sdk.Composition.Settings;

/// <summary>
/// What the settings of a host say of one options type or one of its properties.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public sealed class SettingAttribute : Attribute
{
    /// <summary>Whether the setting is left out of the settings an app manages.</summary>
    public bool Excluded { get; set; }

    public AppSettingKind Kind { get; set; }

    /// <summary>Whether the value is drawn for the app rather than written by somebody.</summary>
    public bool Generated { get; set; }

    /// <summary>The value used on the machine of whoever develops.</summary>
    public string? DevelopmentValue { get; set; }
}
