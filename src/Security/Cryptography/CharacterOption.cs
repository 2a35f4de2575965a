namespace CA.Core.Security.Cryptography
{
    /// <summary>
    /// Whether a class of characters may, must or must not appear in a password.
    /// </summary>
    public enum CharacterOption
    {
        Allowed,
        Required,
        Excluded
    }
}
