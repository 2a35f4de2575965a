using System;
using System.Security.Cryptography;
using System.Text;

namespace CA.Core.Common
{
    public class GuidHelpers : IGuidHelpers
    {
        /// <summary>
        /// Strings are concatenated without a separator, so ("ab","c") and ("a","bc") give the same
        /// Guid.
        /// </summary>
        public Guid CreateType3Guid(params string[] identifyingStrings)
        {
            return CreateType3Guid(string.Join(string.Empty, identifyingStrings));
        }

        /// <summary>
        /// Same input string always gives the same Guid: MD5 over the namespace bytes followed by
        /// the UTF-8 bytes of the string.
        /// </summary>
        public Guid CreateType3Guid(string identifyingString)
        {
            if (identifyingString == null)
            {
                throw new ArgumentNullException(nameof(identifyingString));
            }

            byte[] guidHash;

            byte[] bytesFromString = Encoding.UTF8.GetBytes(identifyingString);

            // Preserve a sane value when byte order is reversed when generating and translating Guids to their byte[] counterpart
            byte[] OidNamespaceBytes = new Guid("6ba7b812-9dad-11d1-80b4-00c04fd430c8").ToByteArray();
            // Guid.ToByteArray stores the first three fields little-endian; reversing them gives
            // network byte order for hashing.
            ReverseGuidBytes(OidNamespaceBytes);

            using (HashAlgorithm algorithm = MD5.Create())
            {
                algorithm.TransformBlock(OidNamespaceBytes, 0, OidNamespaceBytes.Length, null, 0);
                algorithm.TransformFinalBlock(bytesFromString, 0, bytesFromString.Length);

                guidHash = algorithm.Hash;

                // These two lines 1) clear out the version bits and 2) set the version to 3. This is why it is called a Type 3 Guid
                guidHash[6] = (byte)((guidHash[6] & 0x0F) | (3 << 4));
                // Sets the two top bits of byte 8 to binary 10, the RFC 4122 variant.
                guidHash[8] = (byte)((guidHash[8] & 0x3F) | 0x80);

                // Converts the hash back to the little-endian field layout the Guid constructor
                // expects.
                ReverseGuidBytes(guidHash);
            }
            return new Guid(guidHash);
        }

        private static void ReverseGuidBytes(byte[] guid)
        {
            Array.Reverse(guid, 0, 4);
            Array.Reverse(guid, 4, 2);
            Array.Reverse(guid, 6, 2);
        }
    }
}
