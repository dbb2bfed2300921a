/*
 * Checks how an access is read from and written as permission:level text, which malformed text and
 * values are refused, and how a grant merges, checks and narrows accesses. It also checks which
 * permission names are reserved.
 */
using Jalronor.Sdk.Security.Authorization;

namespace Jalronor.Sdk.Security.Tests;

public sealed class AccessTests
{
    [Fact]
    public void An_access_is_parsed_from_and_written_as_permission_and_level()
    {
        var access = Access.Parse("notes.notes:write");

        Assert.Equal(new Access { Permission = "notes.notes", Level = AccessLevel.Write }, access);
        Assert.Equal("notes.notes:write", access.ToString());
        // Levels are ordered, so write satisfies read but not owner.
        Assert.True(access.Satisfies(AccessLevel.Read));
        Assert.False(access.Satisfies(AccessLevel.Owner));
    }

    /// <summary>
    /// Each case breaks one rule: null, no level, two separators, a capitalised level, a blank
    /// permission.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("notes.notes")]
    [InlineData("a:b:write")]
    [InlineData("notes.notes:Write")]
    [InlineData(" :read")]
    public void What_is_not_an_access_is_refused(string? written)
    {
        Assert.False(Access.TryParse(written, null, out _));
        Assert.Throws<FormatException>(() => Access.Parse(written!));
    }

    [Fact]
    public void An_access_is_not_made_of_a_permission_holding_the_separator_or_a_level_off_the_scale()
    {
        // Building an access directly fails with ArgumentException, unlike parsing's
        // FormatException; default is not one of the levels.
        Assert.Throws<ArgumentException>(() => new Access { Permission = "notes:notes", Level = AccessLevel.Read });
        Assert.Throws<ArgumentException>(() => new Access { Permission = "notes.notes", Level = default });
    }

    [Fact]
    public void A_grant_holds_the_richer_of_two_levels_allows_up_to_it_and_is_only_narrowed_by_a_ceiling()
    {
        var grant = AccessGrant.Of(
            Access.Parse("notes.notes:read"),
            Access.Parse("notes.notes:owner"),
            Access.Parse("billing.invoices:write"));

        // Read and owner on the same permission merge into owner.
        Assert.Equal(AccessLevel.Owner, grant.LevelOf("notes.notes"));
        Assert.True(grant.Allows("billing.invoices", AccessLevel.Read));
        Assert.False(grant.Allows("billing.invoices", AccessLevel.Owner));
        // Permission names are matched with case, so Notes.notes is not notes.notes.
        Assert.False(grant.Allows("Notes.notes", AccessLevel.Read));

        // The ceiling caps notes.notes from owner to write and drops billing.invoices, which it
        // lacks. It adds nothing for tenants, which the grant lacks, so one access is left.
        var limited = grant.LimitedBy(AccessGrant.Of(Access.Parse("notes.notes:write"), Access.Parse("tenants:owner")));

        Assert.Equal([Access.Parse("notes.notes:write")], limited.Granted);
    }

    [Fact]
    public void The_permissions_the_framework_recognises_are_reserved_by_their_exact_names()
    {
        Assert.All(
            AppScopedPermissions.Reserved.SelectMany(pair => new[] { pair.Own, pair.OfAnyApp }).Append(JalronorPermissions.Apps),
            permission => Assert.True(JalronorPermissions.IsReserved(permission)));

        // Only exact names count: another case or a longer name is not reserved.
        Assert.False(JalronorPermissions.IsReserved("Jalronor.settings"));
        Assert.False(JalronorPermissions.IsReserved("jalronor.settings.any.more"));
        Assert.False(JalronorPermissions.IsReserved("notes.notes"));
    }
}
