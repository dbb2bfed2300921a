// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// The identifier of an authentication session.
/// </summary>
public readonly record struct SessionId(Guid Value) : IIdentifier<SessionId>
{
    /// <summary>Whether the identifier names nothing.</summary>
    public bool IsEmpty => Value == Identifier.None;

    public static SessionId Of(Guid value) => new(value);

    public override string ToString() => this.ToCanonicalString();
}
