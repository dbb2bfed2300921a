namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Declares what having asked for a command or a query requires of the user who asks for it, read by the
/// authorization that runs before it —
/// so the access the piece of work takes stands in one declaration rather than one written into every
/// handler, where it would quietly stop being true.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public class RequiresPermissionAttribute : Attribute
{
    /// <summary>
    /// What the work takes of one access, taking the named permission at the level asked for.
    /// </summary>
    public RequiresPermissionAttribute(string permission, AccessLevel level)
    {
        // With a single access, Matching makes no difference.
        Access = [new Access { Permission = permission, Level = level }];
    }

    /// <summary>
    /// What the work takes, as written accesses.
    /// Where more than one is named, <see cref="Matching"/> says whether the work takes all of them or
    /// any one of them.
    /// </summary>
    public RequiresPermissionAttribute(params string[] accesses)
    {
        ArgumentNullException.ThrowIfNull(accesses);

        if (accesses.Length is 0)
        {
            throw new ArgumentException("A command or a query that declares the access it takes names at least one.", nameof(accesses));
        }

        // Parse runs when the attribute is read by reflection. An unreadable access therefore
        // throws there, which for AuthorizationDecision is its type initialiser.
        Access = [.. accesses.Select(written => Authorization.Access.Parse(written, null))];
    }

    /// <summary>
    /// What the work takes, as accesses already made — for declarations deriving from this one.
    /// </summary>
    protected RequiresPermissionAttribute(IEnumerable<Access> accesses)
    {
        ArgumentNullException.ThrowIfNull(accesses);

        // The copy comes before the emptiness check, so a lazy sequence is enumerated once, and
        // later changes to it do not reach Access.
        Access = [.. accesses];

        if (Access.Count is 0)
        {
            throw new ArgumentException("A command or a query that declares the access it takes names at least one.", nameof(accesses));
        }
    }

    /// <summary>
    /// The accesses the work takes — at least one. Which of them counts where more are named is
    /// <see cref="Matching"/>'s.
    /// </summary>
    public IReadOnlyList<Access> Access { get; }

    /// <summary>
    /// Whether, where more than one access is named, the work takes all of them or any one of them.
    /// </summary>
    public PermissionMatch Matching { get; set; }

    /// <summary>
    /// Whether the user's grant satisfies what the work takes — all of it, or any one of it where
    /// <see cref="Matching"/> says so.
    /// </summary>
    public bool IsSatisfiedBy(AccessGrant granted)
    {
        ArgumentNullException.ThrowIfNull(granted);

        // With Any the first allowed access ends the check; with All the first refused one does.
        return Matching is PermissionMatch.Any
            ? Access.Any(granted.Allows)
            : Access.All(granted.Allows);
    }

    /// <summary>
    /// The accesses the grant falls short of — every one the user does not have where all are taken,
    /// and all of them where any one would have done.
    /// </summary>
    public IReadOnlyList<Access> Missing(AccessGrant granted)
    {
        ArgumentNullException.ThrowIfNull(granted);

        // A satisfied grant yields an empty list, which PermissionDeniedFor turns into the general
        // wording.
        if (IsSatisfiedBy(granted))
        {
            return [];
        }

        if (Matching is PermissionMatch.Any)
        {
            // IsSatisfiedBy has just returned false under Any, so none of the accesses is allowed
            // and all of them are missing.
            return Access;
        }

        return [.. Access.Where(access => !granted.Allows(access))];
    }
}
