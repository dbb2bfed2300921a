// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// What every identifier is read from and written as.
/// </summary>
public static class Identifier
{
    /// <summary>
    /// The value of an identifier that names nothing.
    /// </summary>
    public static readonly Guid None = Guid.Empty;

    /// <summary>
    /// The identifier <paramref name="written"/> is the canonical form of.
    /// </summary>
    /// <exception cref="FormatException"><paramref name="written"/> is no identifier.</exception>
    public static TIdentifier Parse<TIdentifier>(string written)
        where TIdentifier : IIdentifier<TIdentifier>
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(written);

        return TIdentifier.Of(Guid.Parse(written));
    }

    /// <summary>
    /// The one written form of an identifier, the one <see cref="Parse{TIdentifier}"/> reads back.
    /// </summary>
    public static string ToCanonicalString<TIdentifier>(this TIdentifier id)
        where TIdentifier : IIdentifier<TIdentifier>
        => id.Value.ToString("D");
}
