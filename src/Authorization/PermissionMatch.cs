namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Whether a piece of work naming several accesses takes all of them or any one of them.
/// </summary>
public enum PermissionMatch
{
    /// <summary>
    /// Zero, so an attribute that never sets Matching takes all of its accesses.
    /// </summary>
    All = 0,
    Any = 1,
}
