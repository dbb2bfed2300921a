/*
 * Drives the authorization behaviors over marker records that declare what they need. Each test
 * composes a host with Authorizing and signs a user into a DI scope before running work through
 * Pipeline. Together they pin the refusals and their errors: missing permissions under all or any
 * matching, nobody signed in, undeclared work, a failing registered rule, an unproven e-mail
 * address, and a stream refused before its handler starts. They also pin a system scope passing
 * declared and undeclared work alike.
 */
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Security.Authorization;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Tests;

public sealed class AuthorizationTests
{
    [RequiresPermission("notes.notes:write")]
    public sealed record WriteNote;

    /// <summary>
    /// With no Matching given, each listed access is needed.
    /// </summary>
    [RequiresPermission("notes.notes:owner", "notes.archive:read")]
    public sealed record ArchiveNote;

    [RequiresPermission("notes.notes:owner", "notes.archive:read", Matching = PermissionMatch.Any)]
    public sealed record ReadArchive;

    [AnonymousWork]
    public sealed record Ping;

    [AuthenticatedWork]
    public sealed record WhoAmI;

    public sealed record Undeclared;

    /// <summary>
    /// The record is left open and the attribute is read with inheritance, so InviteAgain needs a
    /// proven address too.
    /// </summary>
    [RequiresVerifiedEmail]
    [AuthenticatedWork]
    public record InviteMember;

    public sealed record InviteAgain : InviteMember;

    /// <summary>
    /// Each call builds a new provider, so a sign-in on the returned scope is not seen by another
    /// call's.
    /// </summary>
    private static IServiceProvider Composed(params (string Key, string? Value)[] settings)
    {
        var host = HostScope.Of(settings);
        host.AddSecurity(composition => composition.Authorizing());

        return host.Services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    [Fact]
    public async Task A_command_the_grant_allows_runs_its_handler()
    {
        var services = Composed();
        // Owner on notes.notes satisfies the write that WriteNote declares.
        Pipeline.SignIn(services, "notes.notes:owner");

        Assert.Equal("done", await Pipeline.Run(services, new WriteNote()));
    }

    [Fact]
    public async Task Declared_permissions_are_refused_naming_what_is_missing_under_all_and_under_any()
    {
        var services = Composed();
        Pipeline.SignIn(services, "notes.notes:owner");

        var all = await Pipeline.Refused(services, new ArchiveNote());
        Assert.Equal(AuthorizationErrors.PermissionDeniedCode, all.Code);
        // Under all, the message names only the missing access, since notes.notes:owner is held.
        Assert.Equal("This work takes notes.archive:read, and the user does not have it.", all.Message);

        Assert.Equal("done", await Pipeline.Run(services, new ReadArchive()));

        var nobody = Composed();
        Pipeline.SignIn(nobody, "notes.notes:read");
        // Read satisfies neither owner on notes.notes nor anything on notes.archive, so both are
        // listed.
        var any = await Pipeline.Refused(nobody, new ReadArchive());
        Assert.Equal("This work takes any one of notes.notes:owner, notes.archive:read, and the user has none of them.", any.Message);
    }

    [Fact]
    public async Task Anonymous_work_runs_for_nobody_and_authenticated_work_refuses_nobody_signed_in()
    {
        var services = Composed();

        Assert.Equal("done", await Pipeline.Run(services, new Ping()));
        Assert.Equal(AuthorizationErrors.NotAuthenticated, await Pipeline.Refused(services, new WhoAmI()));
        // Work declaring permissions refuses nobody signed in with the same error, not a
        // permission one.
        Assert.Equal(AuthorizationErrors.NotAuthenticated, await Pipeline.Refused(services, new WriteNote()));

        // A signed-in user with no accesses is enough for authenticated work.
        Pipeline.SignIn(services);
        Assert.Equal("done", await Pipeline.Run(services, new WhoAmI()));
    }

    [Fact]
    public async Task Undeclared_work_is_refused_unless_the_settings_allow_it()
    {
        var denying = Composed();
        Pipeline.SignIn(denying, "notes.notes:owner");
        Assert.Equal(AuthorizationErrors.NoPermissionDeclared, await Pipeline.Refused(denying, new Undeclared()));

        var allowing = Composed(("Authorization:Undeclared", "Allow"));
        // With undeclared work allowed, it runs even with nobody signed in.
        Assert.Equal("done", await Pipeline.Run(allowing, new Undeclared()));
    }

    [Fact]
    public async Task A_registered_rule_that_fails_refuses_and_a_system_scope_skips_every_decision()
    {
        var error = new Error { Code = "notes.locked", Message = "The note is locked." };
        var host = HostScope.Of();
        host.AddSecurity(composition => composition.Authorizing());
        // The rule is registered after Authorizing, and the user's write grant alone would let
        // WriteNote through, so the refusal below can only come from this rule.
        host.Services.AddSingleton<IAuthorizationRule<WriteNote>>(new Failing(error));
        using var provider = host.Services.BuildServiceProvider();

        var user = provider.CreateScope().ServiceProvider;
        Pipeline.SignIn(user, "notes.notes:write");
        // The rule's own error comes back unchanged, compared by record equality.
        Assert.Equal(error, await Pipeline.Refused(user, new WriteNote()));

        // A second scope of the same provider starts with no user, so the sign-in above does not
        // carry over.
        var system = provider.CreateScope().ServiceProvider;
        system.GetRequiredService<ExecutionScope>().SetSystem("nightly-cleanup");
        Assert.Equal("done", await Pipeline.Run(system, new WriteNote()));
        // Even undeclared work, refused to a user by default, runs in a system scope.
        Assert.Equal("done", await Pipeline.Run(system, new Undeclared()));
    }

    [Fact]
    public async Task A_streaming_query_is_refused_on_enumeration_before_the_handler_gives_an_item()
    {
        var services = Composed();
        var behavior = Assert.Single(services.GetServices<IStreamPipelineBehavior<WriteNote, string>>());
        var started = false;

        async IAsyncEnumerable<string> Handler()
        {
            started = true;
            yield return "note";
            await Task.CompletedTask;
        }

        // Asking for the stream decides nothing yet; enumerating it does.
        var stream = behavior.Handle(new WriteNote(), Handler, CancellationToken.None);
        // The refusal surfaces from the first MoveNextAsync, and started staying false shows the
        // handler was never entered.
        await Assert.ThrowsAsync<AuthorizationDeniedException>(async () => await stream.GetAsyncEnumerator().MoveNextAsync());
        Assert.False(started);

        // Signing in on the same scope lets the same behavior pass the handler's item through.
        Pipeline.SignIn(services, "notes.notes:write");
        Assert.Equal(["note"], await behavior.Handle(new WriteNote(), Handler, CancellationToken.None).ToListAsync());
    }

    [Fact]
    public async Task Work_that_requires_a_verified_email_runs_only_for_a_proven_address_or_where_the_application_covers_it()
    {
        // Each call builds its own host and registers the coverage only when given, which
        // VerifiedEmailRule accepts as optional.
        IServiceProvider SignedIn(bool verified, WorkWithoutAProvenAddress? covered = null)
        {
            var host = HostScope.Of();
            host.AddSecurity(composition => composition.Authorizing());
            if (covered is not null)
            {
                host.Services.AddSingleton(covered);
            }

            var services = host.Services.BuildServiceProvider().CreateScope().ServiceProvider;
            Pipeline.SignIn(services, verified);

            return services;
        }

        Assert.Equal("done", await Pipeline.Run(SignedIn(verified: true), new InviteMember()));

        var unproven = SignedIn(verified: false);
        Assert.Equal("security.email_not_verified", (await Pipeline.Refused(unproven, new InviteMember())).Code);
        Assert.Equal("security.email_not_verified", (await Pipeline.Refused(unproven, new InviteAgain())).Code);
        // WhoAmI declares no need for a verified address, so an unproven one does not stop it.
        Assert.Equal("done", await Pipeline.Run(unproven, new WhoAmI()));

        var covered = SignedIn(verified: false, WorkWithoutAProvenAddress.Of(typeof(InviteAgain)));
        Assert.Equal("done", await Pipeline.Run(covered, new InviteAgain()));
        // Covers is asked of the exact work type, so covering InviteAgain leaves its base
        // InviteMember refused.
        Assert.Equal("security.email_not_verified", (await Pipeline.Refused(covered, new InviteMember())).Code);
    }

    /// <summary>
    /// A rule that refuses any WriteNote with the error it was given.
    /// </summary>
    private sealed class Failing(Error error) : IAuthorizationRule<WriteNote>
    {
        public Task<Result> DecideAsync(WriteNote request, CancellationToken cancellationToken)
            => Task.FromResult(Result.Failure(error));
    }
}
