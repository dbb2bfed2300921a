namespace Jalronor.Sdk.Security.Execution;

/// <summary>
/// Mints the identifiers that stitch one unit of work together across everything it touches.
/// </summary>
public static class CorrelationId
{
    /// <summary>32 lowercase hexadecimal characters of a new GUID.</summary>
    /// <returns>The identifier, in <c>"n"</c> form.</returns>
    public static string New() => Guid.NewGuid().ToString("n");
}
