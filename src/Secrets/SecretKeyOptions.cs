using System.ComponentModel.DataAnnotations;

namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// One key a process holds, as the settings name it.
/// </summary>
public class SecretKeyOptions
{
    /// <summary>The identifier a secret cites the key by.</summary>
    [Required(AllowEmptyStrings = false)]
    public string Id { get; set; }

    /// <summary>The key's bytes, in base64.</summary>
    [Required(AllowEmptyStrings = false)]
    public string Material { get; set; }
}
