namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The permissions Jalronor itself recognises, named in one place so what a piece of work refers to
/// and the authorization that reads them back cannot drift apart.
/// </summary>
public static class JalronorPermissions
{
    /// <summary>
    /// Each OfAnyApp name is its base name plus ".any". IsReserved compares whole names, so neither
    /// acts as a prefix of the other.
    /// </summary>
    public const string Apps = "jalronor.apps";
    public const string Settings = "jalronor.settings";
    public const string SettingsOfAnyApp = "jalronor.settings.any";
    public const string Tenants = "jalronor.tenants";
    public const string TenantsOfAnyApp = "jalronor.tenants.any";
    public const string Members = "jalronor.members";
    public const string MembersOfAnyApp = "jalronor.members.any";
    public const string Federation = "jalronor.federation";
    public const string FederationOfAnyApp = "jalronor.federation.any";
    public const string Entitlements = "jalronor.entitlements";
    public const string EntitlementsOfAnyApp = "jalronor.entitlements.any";
    public const string Billing = "jalronor.billing";
    public const string BillingOfAnyApp = "jalronor.billing.any";

    /// <summary>
    /// Every permission Jalronor itself recognises, so none turns up among what the applications an install
    /// serves declare of their own.
    /// </summary>
    public static readonly IReadOnlyList<string> Reserved =
    [
        Apps,
        Settings,
        SettingsOfAnyApp,
        Tenants,
        TenantsOfAnyApp,
        Members,
        MembersOfAnyApp,
        Federation,
        FederationOfAnyApp,
        Entitlements,
        EntitlementsOfAnyApp,
        Billing,
        BillingOfAnyApp,
    ];

    /// <summary>
    /// Static initialisers run in textual order, so this must stay below Reserved, or ToHashSet
    /// would be given null.
    /// </summary>
    private static readonly IReadOnlySet<string> Names = Reserved.ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Whether the permission is one Jalronor itself recognises rather than one an application declared.
    /// </summary>
    public static bool IsReserved(string permission)
    {
        ArgumentNullException.ThrowIfNull(permission);

        // The match is exact and ordinal, so a name differing only in case is not reserved.
        return Names.Contains(permission);
    }
}
