/*
 * Names six framework resources as pairs of permission strings, one for work on the calling app's
 * own data and one for work on any app's data, and gathers the pairs in Reserved. Each pair is an
 * immutable record whose two required names are checked as they are set, so an instance can only
 * be built with both names non-blank.
 */
namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The pair of permissions a framework resource is reserved under: one for an app's own, one for any app's.
/// </summary>
public sealed record AppScopedPermissions
{
    public static readonly AppScopedPermissions Settings = new()
    {
        Own = "jalronor.settings",
        OfAnyApp = "jalronor.settings.any",
    };

    public static readonly AppScopedPermissions Tenants = new()
    {
        Own = "jalronor.tenants", OfAnyApp = "jalronor.tenants.any",
    };

    public static readonly AppScopedPermissions Members = new()
    {
        Own = "jalronor.members", OfAnyApp = "jalronor.members.any",
    };

    public static readonly AppScopedPermissions Federation = new()
    {
        Own = "jalronor.federation", OfAnyApp = "jalronor.federation.any",
    };

    public static readonly AppScopedPermissions Entitlements = new()
    {
        Own = "jalronor.entitlements", OfAnyApp = "jalronor.entitlements.any",
    };

    public static readonly AppScopedPermissions Billing = new()
    {
        Own = "jalronor.billing", OfAnyApp = "jalronor.billing.any",
    };

    /// <summary>
    /// Static fields are initialized in the order they are written, so this list has to stay below
    /// the six pairs it names; placed above them, it would capture six nulls.
    /// </summary>
    public static readonly IReadOnlyList<AppScopedPermissions> Reserved =
        [Settings, Tenants, Members, Federation, Entitlements, Billing];

    private readonly string _own = string.Empty;
    private readonly string _ofAnyApp = string.Empty;

    public required string Own
    {
        get => _own;

        init
        {
            // A null, empty or whitespace-only name throws ArgumentException inside the object
            // initializer, so the pair being built is never returned.
            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            _own = value;
        }
    }

    public required string OfAnyApp
    {
        get => _ofAnyApp;

        init
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            _ofAnyApp = value;
        }
    }

    /// <summary>
    /// Shows both names in one line, for example "jalronor.settings + jalronor.settings.any".
    /// </summary>
    public override string ToString() => Own + " + " + OfAnyApp;
}
