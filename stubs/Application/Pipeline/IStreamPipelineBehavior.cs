// Stands in for the package Jalronor.Sdk.Application.Pipeline, which no registry serves.
namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// One step of the pipeline a streaming query runs through on its way to its handler.
/// </summary>
public interface IStreamPipelineBehavior<TRequest, TItem>
{
    /// <summary>
    /// Does this step's part, and calls <paramref name="next"/> for the rest of the pipeline and the handler's items.
    /// </summary>
    IAsyncEnumerable<TItem> Handle(TRequest request, StreamHandlerDelegate<TItem> next, CancellationToken cancellationToken);
}
