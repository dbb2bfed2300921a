namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The decisions the authorization behaviours take on their own — where a piece of work declares nothing
/// there is nothing for a rule to reach into, so the options are what the application stakes itself on.
/// </summary>
public sealed class AuthorizationOptions
{
    /// <summary>
    /// <c>Authorization</c>.
    /// </summary>
    public const string SectionName = "Authorization";

    /// <summary>
    /// What is done about a piece of work declaring nothing about the access it takes and not being
    /// anonymous.
    /// </summary>
    public UndeclaredWork Undeclared { get; set; }
}

/// <summary>
/// What is done about a piece of work declaring nothing about the access it takes.
/// </summary>
/// <remarks>
/// Where the stricter setting is taken and a piece of work is declared work anybody may ask for, the
/// declaration — being <see cref="AnonymousWorkAttribute"/> — still decides: the options stake the
/// application on work that says nothing of itself, not on work that says it is anybody's.
/// </remarks>
public enum UndeclaredWork
{
    /// <summary>
    /// Work declaring nothing about the access it takes may not be done.
    /// </summary>
    Deny = 0,

    /// <summary>
    /// Work declaring nothing about the access it takes may be done; what anybody may ask for is then
    /// best declared so with <see cref="AnonymousWorkAttribute"/>.
    /// </summary>
    Allow = 1,
}
