namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Opens a command or a query up to whoever holds no token at all.
/// </summary>
/// <remarks>
/// A command or query carrying neither this nor <see cref="AuthenticatedWorkAttribute"/> is refused rather than let
/// through - which is the point, because the other way round is how a new command ships open by accident.
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class AnonymousWorkAttribute : Attribute;
