namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// Declares that the work may only be done by a user whose e-mail address has been verified.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class RequiresVerifiedEmailAttribute : Attribute;
