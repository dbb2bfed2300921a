// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// The identifier of a tenant.
/// </summary>
public readonly record struct TenantId(Guid Value) : IIdentifier<TenantId>
{
    /// <summary>Whether the identifier names nothing.</summary>
    public bool IsEmpty => Value == Identifier.None;

    public static TenantId Of(Guid value) => new(value);

    /// <summary>
    /// Lets a tenant be compared with <see cref="Identifier.None"/>, as the execution scope does.
    /// </summary>
    public static implicit operator TenantId(Guid value) => new(value);

    public override string ToString() => this.ToCanonicalString();
}
