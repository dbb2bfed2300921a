using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// A further decision on whether a piece of work may be done, taken alongside its declared permission.
/// </summary>
public interface IAuthorizationRule<in TRequest>
{
    /// <summary>
    /// Decides on the <paramref name="request"/>, failing where it may not be done.
    /// </summary>
    Task<Result> DecideAsync(TRequest request, CancellationToken cancellationToken);
}
