namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The accesses a caller holds, one level per resource.
/// </summary>
public sealed class AccessGrant
{
    /// <summary>
    /// Nothing, granted to whoever holds no token at all.
    /// </summary>
    public static readonly AccessGrant Nothing = new(
        new Dictionary<string, AccessLevel>(StringComparer.Ordinal));

    /// <summary>
    /// Keys compare ordinally, so "Notes" and "notes" are two different permissions.
    /// </summary>
    private readonly IReadOnlyDictionary<string, AccessLevel> _levels;

    private AccessGrant(IReadOnlyDictionary<string, AccessLevel> levels) => _levels = levels;

    /// <summary>
    /// Builds new Access objects on every read, in dictionary order, with no ordering guaranteed.
    /// </summary>
    public IReadOnlyCollection<Access> Granted => [.. _levels.Select(level => new Access
    {
        Permission = level.Key, Level = level.Value,
    })];

    public static AccessGrant Of(IEnumerable<Access> accesses)
    {
        ArgumentNullException.ThrowIfNull(accesses);

        // An empty sequence yields a grant that allows nothing, just like Nothing.
        var levels = new Dictionary<string, AccessLevel>(StringComparer.Ordinal);

        foreach (var access in accesses)
        {
            // A resource granted twice at different levels is held at the richer of the two.
            levels[access.Permission] = levels.TryGetValue(access.Permission, out var held) && held > access.Level
                ? held
                : access.Level;
        }

        return new AccessGrant(levels);
    }

    public static AccessGrant Of(params Access[] accesses) => Of(accesses.AsEnumerable());

    /// <summary>
    /// Whether <paramref name="permission"/> is held at <paramref name="level"/> or a richer one.
    /// </summary>
    public bool Allows(string permission, AccessLevel level)
    {
        ArgumentNullException.ThrowIfNull(permission);

        // A permission the grant does not name is refused at every level, however low.
        return LevelOf(permission) is { } held && held >= level;
    }

    public bool Allows(Access access)
    {
        ArgumentNullException.ThrowIfNull(access);

        return Allows(access.Permission, access.Level);
    }

    public AccessLevel? LevelOf(string permission)
    {
        ArgumentNullException.ThrowIfNull(permission);

        return _levels.TryGetValue(permission, out var level) ? level : null;
    }

    /// <summary>
    /// What this grant is worth once the work behind it is done on a caller's behalf - never a level this grant did
    /// not hold, so composing grants can only ever narrow them.
    /// </summary>
    public AccessGrant LimitedBy(AccessGrant ceiling)
    {
        ArgumentNullException.ThrowIfNull(ceiling);

        // Permissions absent from the ceiling are dropped. The rest keep the poorer of the two
        // levels, so write held under a poorer ceiling level keeps that poorer level. The
        // comparison relies on richer levels having higher numeric values.
        return Of(Granted
            .Where(access => ceiling.LevelOf(access.Permission) is not null)
            .Select(access => new Access
            {
                Permission = access.Permission,
                Level = (AccessLevel)Math.Min((int)access.Level, (int)ceiling.LevelOf(access.Permission)!.Value),
            }));
    }
}
