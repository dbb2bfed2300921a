// Stands in for the package Jalronor.Sdk.Composition.Settings, which no registry serves.
namespace Jalronor.Sdk.Composition.Settings;

/// <summary>
/// What kind of value a setting holds.
/// </summary>
public enum AppSettingKind
{
    /// <summary>A value that may be shown, the default.</summary>
    Plain = 0,

    /// <summary>A secret of the app, kept out of sight.</summary>
    AppSecret = 1,
}
