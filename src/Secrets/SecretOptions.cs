using Jalronor.Sdk.Composition.Settings;

namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// KeysSetting and ActiveKeySetting are spelled out by hand as SectionName plus the property name.
/// Renaming either means changing both, or messages point to a setting that is not read.
/// </summary>
[Setting(Excluded = true)]
public sealed class SecretOptions
{
    /// <summary>The section the settings are bound from.</summary>
    public const string SectionName = "Secrets";

    /// <summary>The setting the keys are read from.</summary>
    public const string KeysSetting = "Secrets:EncryptionKeys";

    /// <summary>The setting the key a process writes with is read from.</summary>
    public const string ActiveKeySetting = "Secrets:ActiveKeyId";

    /// <summary>Which of the keys below is the one writes are keyed with.</summary>
    public string? ActiveKeyId { get; set; }

    /// <summary>The environment the process runs as, where the settings name it rather than the host.</summary>
    public string? Environment { get; set; }

    /// <summary>Every key this process holds, the active one among them, which is what allows a secret to survive a rollover.</summary>
    public IList<SecretKeyOptions> EncryptionKeys { get; set; } = [];
}
