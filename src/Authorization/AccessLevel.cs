namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// How far an access to a permission reaches.
/// </summary>
public enum AccessLevel
{
    /// <summary>
    /// Starts at 1, so default(AccessLevel), which is 0, names no level.
    /// </summary>
    Read = 1,
    Write = 2,
    Owner = 3,
}
