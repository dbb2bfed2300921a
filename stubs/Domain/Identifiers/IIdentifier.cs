// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// An identifier over a <see cref="Guid"/>, which <see cref="Identifier"/> reads and writes alike for every kind.
/// </summary>
public interface IIdentifier<TSelf>
    where TSelf : IIdentifier<TSelf>
{
    Guid Value { get; }

    /// <summary>
    /// The identifier of this kind over <paramref name="value"/>.
    /// </summary>
    static abstract TSelf Of(Guid value);
}
