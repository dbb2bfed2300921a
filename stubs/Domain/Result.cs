// Stands in for the package Jalronor.Sdk.Domain, which no registry serves.
namespace Jalronor.Sdk.Domain;

/// <summary>
/// The outcome of a piece of work: a success, or a failure carrying its <see cref="Domain.Error"/>.
/// </summary>
public sealed class Result
{
    private readonly Error? _error;

    private Result(Error? error) => _error = error;

    public bool IsFailure => _error is not null;

    /// <summary>
    /// Why the work failed; a success has no error to give.
    /// </summary>
    public Error Error => _error ?? throw new InvalidOperationException("A successful result carries no error.");

    public static Result Success() => new(null);

    public static Result Failure(Error error)
    {
        ArgumentNullException.ThrowIfNull(error);

        return new Result(error);
    }
}
