// Stands in for the package Jalronor.Sdk.Composition.Time, which no registry serves.
namespace Jalronor.Sdk.Composition.Time;

/// <summary>
/// The clock the SDK registers where the host registers none.
/// </summary>
public sealed class StorableTimeProvider : TimeProvider
{
    private StorableTimeProvider()
    {
    }

    /// <summary>
    /// The system's clock; nothing is overridden, so it reads the time as <see cref="TimeProvider.System"/> does.
    /// </summary>
    public static new StorableTimeProvider System { get; } = new();
}
