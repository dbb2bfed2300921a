// Stands in for the package Jalronor.Sdk.Application.Pipeline, which no registry serves.
namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// The rest of the pipeline behind a behavior, ending in the handler.
/// </summary>
public delegate Task<TResponse> RequestHandlerDelegate<TResponse>();
