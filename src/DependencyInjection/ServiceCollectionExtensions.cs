/*
 * Registers security services in four groups that can each be called on its own: the scoped
 * execution-context chain, the secret key ring and cipher, authorization in front of the request
 * pipelines, and access-token signing. Most registrations use TryAdd, so a service the host
 * registered first is kept and a repeated call adds nothing twice. Authorization instead guards
 * itself by looking for its own behavior. Configuration sections are bound to options and
 * validated on start, so a malformed key or a zero lifetime surfaces when the host starts rather
 * than at first use.
 */
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Composition.DependencyInjection;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Secrets;
using Jalronor.Sdk.Security.Tenants;
using Jalronor.Sdk.Security.Tokens;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Security.DependencyInjection;

/// <summary>
/// Registers the <see cref="Execution.IExecutionContext"/> chain, the secret key ring, authorization and access
/// tokens.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Wires the <see cref="Execution.IExecutionContext"/> chain into <paramref name="services"/>.
    /// </summary>
    public static IServiceCollection AddSecurity(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddLogging();

        // IExecutionContext resolves to this same scoped ExecutionScope, so both service types
        // hand out one shared object per scope rather than two separate ones.
        services.TryAddScoped<Execution.ExecutionScope>();
        services.TryAddScoped<Execution.IExecutionContext>(provider => provider.GetRequiredService<Execution.ExecutionScope>());
        services.TryAddScoped<ICurrentUser, ScopedCurrentUser>();
        services.TryAddScoped<ITenantContext, ScopedTenantContext>();

        return services;
    }

    /// <summary>
    /// Makes the secret key ring available to anything that asks for an <see cref="ISecretCipher"/>.
    /// </summary>
    public static IServiceCollection AddJalronorSecrets(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // With ValidateOnStart, SecretKeysValidator, registered below, runs when the host starts
        // as well as on first read.
        services.AddOptions<SecretOptions>()
            .Bind(configuration.GetSection(SecretOptions.SectionName))
            .ValidateOnStart();

        services.AddSingleton<IValidateOptions<SecretOptions>, SecretKeysValidator>();

        // Built on first resolve from the validated options, together with the two setting names,
        // and then shared for the container's lifetime.
        services.TryAddSingleton(provider =>
        {
            var options = provider.GetRequiredService<IOptions<SecretOptions>>().Value;

            return SecretKeyRing.Of(
                options.EncryptionKeys.ToArray(),
                options.ActiveKeyId,
                SecretOptions.KeysSetting,
                SecretOptions.ActiveKeySetting);
        });

        services.TryAddSingleton<ISecretCipher, AesGcmSecretCipher>();

        return services;
    }

    /// <summary>
    /// Wires authorization in front of every command, every query and every stream.
    /// </summary>
    internal static IServiceCollection AddJalronorAuthorization(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // If the open-generic authorization behavior is already in the collection, this method ran
        // before or the host added it. Returning here keeps exactly one authorization step per
        // request.
        if (services.Any(service => service.ServiceType == typeof(IPipelineBehavior<,>)
            && service.ImplementationType == typeof(AuthorizationBehavior<,>)))
        {
            return services; // Registered already.
        }

        services.AddAppSettings(settings => settings.Define<AuthorizationOptions>(AuthorizationOptions.SectionName));

        services.AddOptions<AuthorizationOptions>()
            .Bind(configuration.GetSection(AuthorizationOptions.SectionName))
            .ValidateDataAnnotations()
            .ValidateOnStart();

        // The behaviors need IExecutionContext, so authorization stays usable even when the host
        // never called AddSecurity; TryAdd keeps this harmless if it did.
        services.AddSecurity();

        // A decision has to come before anything else the pipeline does, so a command a caller may not run does
        // not get as far as opening the database, sending a request downstream, or logging its own success.
        InFrontOf(services, typeof(IPipelineBehavior<,>), typeof(AuthorizationBehavior<,>));
        // Stream requests have their own pipeline service type, so the stream behavior has to be
        // put in front of that list separately.
        InFrontOf(services, typeof(IStreamPipelineBehavior<,>), typeof(AuthorizationStreamBehavior<,>));
        // Both behaviors run every rule registered for the work, so the proven address that
        // RequiresVerifiedEmail asks for is decided there, for every request.
        services.AddTransient(typeof(IAuthorizationRule<>), typeof(VerifiedEmailRule<>));

        return services;
    }

    /// <summary>
    /// Inserts the behavior just ahead of the first descriptor whose service type is exactly the
    /// given open generic, or appends it when there is none. Example: with [X:
    /// IPipelineBehavior&lt;,&gt;, Y: ILogger&lt;&gt;, Z: IPipelineBehavior&lt;,&gt;] it lands at
    /// index 0, before X. Descriptors for closed types such as IPipelineBehavior&lt;Foo, Bar&gt; do
    /// not match and stay where they are.
    /// </summary>
    private static void InFrontOf(IServiceCollection services, Type pipeline, Type behavior)
    {
        var registered = ServiceDescriptor.Transient(pipeline, behavior);

        for (var index = 0; index < services.Count; index++)
        {
            if (services[index].ServiceType == pipeline)
            {
                services.Insert(index, registered);

                return;
            }
        }

        services.Add(registered);
    }

    /// <summary>
    /// Wires access tokens into <paramref name="services"/>.
    /// </summary>
    public static IServiceCollection AddJalronorTokens(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.AddAppSettings(settings => settings.Define<TokenOptions>(TokenOptions.SectionName));

        // A blank SigningKey or PreviousSigningKey passes every check. The length checks also pass
        // a key that does not decode, so a malformed key is reported once, by its base64 message,
        // and not twice. A decoded key shorter than MinimumSigningKeyBytes fails, and so does a
        // lifetime of TimeSpan.Zero or less.
        services.AddOptions<TokenOptions>()
            .Bind(configuration.GetSection(TokenOptions.SectionName))
            .Validate(
                options => string.IsNullOrWhiteSpace(options.SigningKey)
                    || SigningKeyMaterial.TryDecode(options.SigningKey, out _),
                $"'Authentication:{nameof(TokenOptions.SigningKey)}' has to be a secret written in base64, " +
                $"and this one is not.")
            .Validate(
                options =>
                    string.IsNullOrWhiteSpace(options.SigningKey)
                    || !SigningKeyMaterial.TryDecode(options.SigningKey, out var material)
                    || material.Length >= TokenOptions.MinimumSigningKeyBytes,
                $"'Authentication:{nameof(TokenOptions.SigningKey)}' has to be at least " +
                $"{TokenOptions.MinimumSigningKeyBytes} bytes once decoded.")
            .Validate(
                options => string.IsNullOrWhiteSpace(options.PreviousSigningKey)
                    || SigningKeyMaterial.TryDecode(options.PreviousSigningKey, out _),
                $"'Authentication:{nameof(TokenOptions.PreviousSigningKey)}' has to be a secret written " +
                $"in base64, and this one is not.")
            .Validate(
                options =>
                    string.IsNullOrWhiteSpace(options.PreviousSigningKey)
                    || !SigningKeyMaterial.TryDecode(options.PreviousSigningKey, out var material)
                    || material.Length >= TokenOptions.MinimumSigningKeyBytes,
                $"'Authentication:{nameof(TokenOptions.PreviousSigningKey)}' has to be at least " +
                $"{TokenOptions.MinimumSigningKeyBytes} bytes once decoded.")
            .Validate(
                options => options.AccessTokenLifetime > TimeSpan.Zero,
                $"'Authentication:{nameof(TokenOptions.AccessTokenLifetime)}' has to be longer than nothing.")
            .Validate(
                options => options.RefreshTokenLifetime > TimeSpan.Zero,
                $"'Authentication:{nameof(TokenOptions.RefreshTokenLifetime)}' has to be longer than nothing.")
            .ValidateOnStart();

        // The system clock is only a default: a TimeProvider registered earlier, such as a fixed
        // clock, is kept.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);
        services.TryAddSingleton<SigningKeys>();
        services.TryAddSingleton<IAccessTokenIssuer, AccessTokenIssuer>();

        return services;
    }
}
