/*
 * Groups four independently settable CharacterOption properties for digit, lowercase, uppercase
 * and non-alphanumeric characters.
 */
namespace CA.Core.Security.Cryptography
{
    public class PasswordOptions
    {
        public CharacterOption Digit { get; set; }
        public CharacterOption Lowercase { get; set; }
        public CharacterOption Uppercase { get; set; }
        public CharacterOption NonAlphanumeric { get; set; }
    }
}
