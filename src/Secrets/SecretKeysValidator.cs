using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// Refuses <see cref="SecretOptions"/> a process could not seal with, once the host knows what it is.
/// </summary>
/// <remarks>
/// Run by the host before it starts, so a process whose keys are wrong does not come up at all rather than failing on the first
/// secret it reads or writes.
/// </remarks>
public sealed class SecretKeysValidator : IValidateOptions<SecretOptions>
{
    /// <summary>
    /// The host's environment, or <see langword="null"/> where none is given.
    /// </summary>
    private readonly IHostEnvironment? _host;

    /// <summary>
    /// For the one it is.
    /// </summary>
    /// <param name="host">
    /// What the environment of the host is, or <see langword="null"/>; <see cref="SecretOptions.Environment"/> is preferred
    /// where the settings name it.
    /// </param>
    public SecretKeysValidator(IHostEnvironment? host = null)
    {
        // The host is optional, so the validator can be built where no host environment is
        // registered.
        _host = host;
    }

    /// <summary>
    /// The failures, where the ring the options name is one a process could not build.
    /// </summary>
    /// <param name="name">The name of the options.</param>
    /// <param name="options">The options.</param>
    /// <returns><see cref="ValidateOptionsResult.Success"/> where the ring can be built.</returns>
    public ValidateOptionsResult Validate(string? name, SecretOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // The host's, where the settings do not name an environment of their own.
        var environment = string.IsNullOrWhiteSpace(options.Environment) ? _host?.EnvironmentName : options.Environment;

        // The spread copies the IList into the IReadOnlyList that FailuresOf takes.
        var failures = SecretKeyRing.FailuresOf(
            [.. options.EncryptionKeys],
            options.ActiveKeyId,
            SecretOptions.KeysSetting,
            SecretOptions.ActiveKeySetting,
            environment);

        // Every failure is passed on, so startup reports all of them and not only the first.
        return failures.Count == 0
            ? ValidateOptionsResult.Success
            : ValidateOptionsResult.Fail(failures);
    }
}
