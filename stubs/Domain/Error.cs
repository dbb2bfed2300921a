// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain;

/// <summary>
/// Why a piece of work did not succeed: a stable code to tell it by, and words for whoever reads it.
/// </summary>
public sealed record Error
{
    public required string Code { get; init; }

    public required string Message { get; init; }
}
