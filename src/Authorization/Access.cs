namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// One thing a caller may do, and the level at which it may do it.
/// </summary>
/// <remarks>
/// Written as <c>permission:level</c> - <c>notes.notes:write</c> - because a token, a handler and a grant all have to
/// name in the same way what is being asked for, and a string is what all three can carry.
/// </remarks>
public sealed record Access : IParsable<Access>
{
    /// <summary>
    /// Sits between the two parts, and may not appear in either of them.
    /// </summary>
    public const char Separator = ':';

    private readonly string _permission = string.Empty;
    private readonly AccessLevel _level;

    /// <summary>
    /// The resource the caller is being given access to, named the way a <c>Permission</c> constant names it.
    /// </summary>
    public required string Permission
    {
        get => _permission;

        init
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(value);

            // Keeping the separator out of the permission is what lets ToString and Parse
            // round-trip: "notes.notes:write" splits into exactly two parts.
            if (value.Contains(Separator, StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    $"A permission names the resource it protects and nothing else, and '{value}' carries the " +
                        $"'{Separator}' the level is written after.",
                    nameof(value));
            }

            _permission = value;
        }
    }

    /// <summary>
    /// How far the caller may go with that resource.
    /// </summary>
    public required AccessLevel Level
    {
        get => _level;

        init
        {
            // Refuses integers cast to AccessLevel outside the defined values; Satisfies and
            // grants would otherwise compare them numerically.
            if (!Enum.IsDefined(value))
            {
                throw new ArgumentException(
                    $"An access is held at one of the levels of the scale, and '{value}' is none of them.",
                    nameof(value));
            }

            _level = value;
        }
    }

    public static Access Parse(string written, IFormatProvider? provider = null)
        => TryParse(written, provider, out var access)
            ? access
            : throw new FormatException(
                $"'{written}' is not an access: one is written as 'permission{Separator}level', where the level is " +
                    $"one of {WrittenLevels()}.");

    /// <summary>
    /// The provider is ignored. Never throws on bad input: "a:b:write" splits into three parts and
    /// fails, and so does a level written in any other case than lower, such as "Write".
    /// </summary>
    public static bool TryParse(string? written, IFormatProvider? provider, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out Access result)
    {
        result = null;

        if (string.IsNullOrWhiteSpace(written))
        {
            return false;
        }

        var parts = written.Split(Separator);

        // A blank permission is caught here, so the Permission setter's throw is never reached
        // from parsing.
        if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]) || !LevelOf(parts[1], out var level))
        {
            return false;
        }

        // Cannot throw: parts[0] holds no separator and is not blank, and the level came from the
        // enum itself.
        result = new Access { Permission = parts[0], Level = level };

        return true;
    }

    /// <summary>
    /// Whether holding this is enough to be granted <paramref name="level"/> - a caller who reads is not thereby
    /// allowed to write.
    /// </summary>
    public bool Satisfies(AccessLevel level) => Level >= level;

    public override string ToString() => $"{Permission}{Separator}{Written(Level)}";

    /// <summary>
    /// The one written form of a level, used by both ToString and parsing, so the two always agree.
    /// </summary>
    private static string Written(AccessLevel level) => level.ToString().ToLowerInvariant();

    private static bool LevelOf(string written, out AccessLevel level)
    {
        foreach (var possible in Enum.GetValues<AccessLevel>())
        {
            if (string.Equals(Written(possible), written, StringComparison.Ordinal))
            {
                level = possible;

                return true;
            }
        }

        // Only meaningful when false is returned; the caller checks the bool before using the
        // level.
        level = default;

        return false;
    }

    private static string WrittenLevels() => string.Join(", ", Enum.GetValues<AccessLevel>().Select(Written));
}
