// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// The identifier of a user.
/// </summary>
public readonly record struct UserId(Guid Value) : IIdentifier<UserId>
{
    /// <summary>Whether the identifier names nothing.</summary>
    public bool IsEmpty => Value == Identifier.None;

    public static UserId Of(Guid value) => new(value);

    public override string ToString() => this.ToCanonicalString();
}
