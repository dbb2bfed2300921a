// Stands in for the package Jalronor.Sdk.Application.Pipeline, which no registry serves.
namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// The rest of a streaming pipeline behind a behavior, ending in the handler's items.
/// </summary>
public delegate IAsyncEnumerable<TItem> StreamHandlerDelegate<TItem>();
