namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Marks a command or a query as needing no particular access - only that the caller is someone the framework knows.
/// </summary>
/// <remarks>
/// Needing no particular access is not the same as being open: a caller who holds no token at all is refused, so that
/// a new command does not ship open to everyone by accident.
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class AuthenticatedWorkAttribute : Attribute;
