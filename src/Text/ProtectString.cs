/*
 * Encrypts text with the Windows Data Protection API in current-user scope and carries the result
 * as Base64, so decrypting needs the same user account. Text is encoded as UTF-16 before
 * protection and decoded the same way afterwards, and null or empty input maps to an empty string
 * in both directions.
 */
using System.Security.Cryptography;
using System.Text;

namespace CA.Core.Text
{
    public static class ProtectString
    {
        public static string Encrypt(string unprotectedText)
        {
            if (string.IsNullOrEmpty(unprotectedText))
            {
                return string.Empty;
            }

            byte[] protectedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(unprotectedText),
                null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedData);
        }

        public static string? Decrypt(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText))
            {
                return string.Empty;
            }

            byte[] protectedData = Convert.FromBase64String(protectedText);
            byte[] unprotectedData = ProtectedData.Unprotect(protectedData, null, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(unprotectedData);
        }
    }
}
