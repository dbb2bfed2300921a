namespace Jalronor.Sdk.Security.Secrets;

/// <summary>
/// What a reader of a secret is met with when it cannot open one of them.
/// </summary>
public sealed class SecretCipherException : Exception
{
    /// <summary>
    /// For the one it is.
    /// </summary>
    /// <param name="message">What went wrong, in terms an operator reading a log understands.</param>
    /// <param name="keyId">The key the secret was written under, or <see langword="null"/> when the secret is not one at all.</param>
    private SecretCipherException(string message, string? keyId)
        : base(message)
    {
        // KeyId is null only from the format and separator factories, where no key was read from
        // the secret.
        KeyId = keyId;
    }

    /// <summary>
    /// The key the secret was written under, or <see langword="null"/> when the format of the secret is not read at all.
    /// </summary>
    public string? KeyId { get; }

    /// <summary>
    /// A secret cited a key this process does not hold.
    /// </summary>
    /// <param name="keyId">The key the secret cites.</param>
    /// <param name="keysSetting">The setting the key is held in, so the message says where to put it.</param>
    public static SecretCipherException OfAKeyThisProcessDoesNotHold(string keyId, string keysSetting)
    {
        // Only null is refused, so an empty key id still makes a message. The setting must have
        // text, because the message tells the operator to add the key there.
        ArgumentNullException.ThrowIfNull(keyId);
        ArgumentException.ThrowIfNullOrWhiteSpace(keysSetting);

        return new SecretCipherException(
            $"The secret was sealed with the key '{keyId}', which this process does not hold. " +
            $"Add it to '{keysSetting}' before reading rows written with it.",
            keyId);
    }

    /// <summary>
    /// A value that does not read as one of the secrets the cipher writes.
    /// </summary>
    /// <returns>The exception, to be thrown.</returns>
    public static SecretCipherException OfAFormatThatIsNotRead()
    {
        // Built from the constants, so the message follows any change to Version or Separator.
        // Today it reads "v1:<key id>:<nonce>:<tag>:<cipher>".
        return new SecretCipherException(
            "The secret is not of a format this package reads. A sealed secret reads as '" +
            $"{SealedSecret.Version}{SealedSecret.Separator}<key id>{SealedSecret.Separator}<nonce>{SealedSecret.Separator}" +
            $"<tag>{SealedSecret.Separator}<cipher>', in base64url.",
            null);
    }

    /// <summary>
    /// An app, an environment or a key of a setting that carries the unit separator the three of them are named by.
    /// </summary>
    /// <returns>The exception, to be thrown.</returns>
    public static SecretCipherException OfASettingNamedWithTheSeparator()
    {
        // No key is named, because the refusal comes before any key is involved.
        return new SecretCipherException(
            "The app, the environment or the key of a setting carries the unit separator the three of them are named by. A value " +
            "sealed under a name two different settings can spell is a value that opens under the wrong one, so it is refused " +
            "instead of written.",
            null);
    }

    /// <summary>
    /// A secret whose tag did not match, which is what an altered secret is met with.
    /// </summary>
    /// <param name="keyId">The key the secret cites.</param>
    public static SecretCipherException OfASecretThatDidNotOpen(string keyId)
    {
        ArgumentNullException.ThrowIfNull(keyId);

        // The message gives both causes, because a tag that does not match cannot tell an altered
        // secret from one copied from elsewhere.
        return new SecretCipherException(
            $"The secret did not open with the key '{keyId}' it cites. It was altered since it was written, or it was copied from " +
            "the row of something else.",
            keyId);
    }
}
