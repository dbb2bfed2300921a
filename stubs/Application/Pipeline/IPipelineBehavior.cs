// Stands in for the package Jalronor.Sdk.Application.Pipeline, which no registry serves.
namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// One step of the pipeline a command or a query runs through on its way to its handler.
/// </summary>
public interface IPipelineBehavior<TRequest, TResponse>
{
    /// <summary>
    /// Does this step's part, and calls <paramref name="next"/> for the rest of the pipeline and the handler.
    /// </summary>
    Task<TResponse> HandleAsync(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken);
}
