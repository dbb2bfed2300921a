namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// Protects a credential at rest, and opens it back again where the work needs it.
/// </summary>
/// <remarks>
/// Protecting and opening are the same operation with opposite ends, and the pair are kept together.
/// </remarks>
public interface ISecretCipher
{
    /// <summary>
    /// Seals the <paramref name="value"/>, binding the sealed result to the
    /// <paramref name="authenticatedData"/>.
    /// </summary>
    string Protect(string value, string authenticatedData);

    /// <summary>
    /// Opens what <see cref="Protect"/> sealed.
    /// </summary>
    string Unprotect(string sealedSecret, string authenticatedData);
}
