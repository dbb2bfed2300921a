/*
 * Composes the library into a host over in-memory configuration and exercises it once from one DI
 * scope: two commands through the pipeline behaviors, a secret sealed and opened, an access token
 * issued and validated, and a payload signed and opened. The user and tenant are set on that
 * scope's ExecutionScope before any command runs, and the keys are drawn fresh on each run.
 */
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Example;
using Jalronor.Sdk.Security.Execution;
using Jalronor.Sdk.Security.Identity;
using Jalronor.Sdk.Security.Secrets;
using Jalronor.Sdk.Security.Signatures;
using Jalronor.Sdk.Security.Tenants;
using Jalronor.Sdk.Security.Tokens;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;

// Plays the host of the library and runs its jobs once. Keys are drawn at start, so nothing secret is written down.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["Secrets:ActiveKeyId"] = "example",
        ["Secrets:EncryptionKeys:0:Id"] = "example",
        ["Secrets:EncryptionKeys:0:Material"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
        ["Authentication:SigningKey"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
        ["Authentication:Issuer"] = "jalronor-example",
        ["Authentication:Audience"] = "notes",
    })
    .Build();

var host = new ExampleHost(new ServiceCollection(), configuration);
// Authorizing is what adds the authorization behaviors; without it Run finds none and calls the
// handler step directly.
host.AddSecurity(security => security.Authorizing());
host.Services.AddJalronorSecrets(configuration);
host.Services.AddJalronorTokens(configuration);

using var provider = host.Services.BuildServiceProvider();
// There is one ExecutionScope per DI scope, so everything below resolves from this scope to see
// the context set next.
using var scope = provider.CreateScope();
var services = scope.ServiceProvider;

// The border's part: the unit of work is a signed-in user's, in one tenant.
var user = new AuthenticatedUser
{
    Id = new UserId(Guid.NewGuid()),
    Name = "Ada",
    IsEmailVerified = true,
    Access = AccessGrant.Of(Access.Parse("notes.notes:write")),
};
var tenant = new TenantId(Guid.NewGuid());
services.GetRequiredService<ExecutionScope>()
    .Set(new ResolvedExecutionContext { User = user, Tenant = new ResolvedTenant { TenantId = tenant } });

await Run(new WriteNote("Groceries"));
// DeleteNote declares owner on notes.notes while the user holds only write, which does not satisfy
// owner, so its refusal is what Run's catch prints.
await Run(new DeleteNote("Groceries"));

var cipher = services.GetRequiredService<ISecretCipher>();
var sealedSecret = cipher.Protect("smtp-password", "mail:smtp");
Console.WriteLine($"Secret sealed as {sealedSecret}, opened again as {cipher.Unprotect(sealedSecret, "mail:smtp")}");

var token = services.GetRequiredService<IAccessTokenIssuer>().Issue(new AccessTokenRequest
{
    User = user.Id,
    Tenant = tenant,
    Session = new SessionId(Guid.NewGuid()),
    Name = user.Name,
    EmailVerified = user.IsEmailVerified,
    Access = user.Access,
});
// Validation takes its parameters from the TokenOptions and SigningKeys resolved from the same
// provider that issued the token.
var validated = await new JsonWebTokenHandler().ValidateTokenAsync(
    token.Value,
    TokenValidation.ParametersFor(
        services.GetRequiredService<IOptionsMonitor<TokenOptions>>(), services.GetRequiredService<SigningKeys>()));
Console.WriteLine(
    $"Access token until {token.ExpiresAt:u}: {(validated.IsValid ? "valid" : $"refused, {validated.Exception.Message}")}");

var seed = Convert.ToBase64String(RandomNumberGenerator.GetBytes(Ed25519Keys.KeyBytes));
var envelope = SignedEnvelope.Sign("{\"note\":\"Groceries\"}"u8, seed);
// TryOpen is given the trusted public keys as a list; the only one here is derived from the seed
// that signed, and payload is read only when it returns true.
Console.WriteLine(
    SignedEnvelope.TryOpen(envelope, [Ed25519Keys.PublicKeyOf(seed, "Example:Seed")], out var payload)
        ? $"Envelope opened with the derived public key: {Encoding.UTF8.GetString(payload)}"
        : "Envelope refused");

// The mediator's part: the behaviors the services resolve, with the handler last.
async Task Run<TCommand>(TCommand command)
{
    // The innermost step stands in for a handler and answers with the record's text, such as
    // "handled WriteNote { Title = Groceries }".
    RequestHandlerDelegate<string> next = () => Task.FromResult($"handled {command}");
    // Wrapping in reverse leaves the first registered behavior outermost: for A then B, next ends
    // up calling A, whose next calls B, whose next calls the handler.
    foreach (var behavior in services.GetServices<IPipelineBehavior<TCommand, string>>().Reverse())
    {
        // Copying next keeps each lambda bound to the step beneath it; capturing next itself would
        // make the outermost call loop into itself.
        var inner = next;
        next = () => behavior.HandleAsync(command, inner, CancellationToken.None);
    }

    try
    {
        Console.WriteLine($"{typeof(TCommand).Name}: {await next()}");
    }
    catch (AuthorizationDeniedException denied)
    {
        Console.WriteLine($"{typeof(TCommand).Name}: refused, {denied.Error.Code}: {denied.Error.Message}");
    }
}
