namespace Jalronor.Sdk.Security.Tokens;

/// <summary>
/// Issues access tokens.
/// </summary>
public interface IAccessTokenIssuer
{
    /// <summary>
    /// Issues an access token for <paramref name="request"/>'s subject.
    /// </summary>
    AccessToken Issue(AccessTokenRequest request);
}
