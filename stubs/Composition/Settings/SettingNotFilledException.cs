// Stands in for the package Jalronor.Sdk.Composition.Settings, which no registry serves.
namespace Jalronor.Sdk.Composition.Settings;

/// <summary>
/// What work that needs a setting meets where nobody filled it in.
/// </summary>
public sealed class SettingNotFilledException : Exception
{
    public SettingNotFilledException(string setting)
        : this([setting])
    {
    }

    public SettingNotFilledException(IEnumerable<string> settings)
        : base(MessageOf(settings))
    {
    }

    private static string MessageOf(IEnumerable<string> settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return $"Not filled in, and needed: {string.Join(", ", settings.Select(setting => $"'{setting}'"))}.";
    }
}
