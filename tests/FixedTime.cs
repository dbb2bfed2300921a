namespace Jalronor.Sdk.Security.Tests;

/// <summary>
/// A clock that stands still, so what is judged against the time can be told exactly.
/// </summary>
internal sealed class FixedTime(DateTimeOffset now) : TimeProvider
{
    public override DateTimeOffset GetUtcNow() => now;
}
