using System;

using Newtonsoft.Json;

namespace CA.Core.Security.Cryptography
{
    /// <summary>
    /// An encrypted string instance that is encrypted upon creation and only exposes decrypted values via a safe accessor.
    /// </summary>
    public sealed class EncryptedString : IEquatable<EncryptedString>
    {
        /// <summary>
        /// Stores the encrypted null value
        /// </summary>
        public const string EncryptedNull = "[NULL]";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedString"/> class from the encrypted string value.
        /// </summary>
        [JsonConstructor]
        private EncryptedString(string encryptedValue)
        {
            // Null is stored as the EncryptedNull marker, so EncryptedValue is never null once
            // constructed.
            this.EncryptedValue = encryptedValue ?? EncryptedNull;
        }

        /// <summary>
        /// Gets <see cref="EncryptedString"/> instance representing <c>null</c> string.
        /// </summary>
        public static EncryptedString Empty => EncryptedString.FromEncrypted(null);

        /// <summary>
        ///     The encrypted value being stored by this instance. 
        /// </summary>
        public string EncryptedValue { get; }
        
        /// <summary>
        /// Implicitly encrypts the given string and creates a new <see cref="EncryptedString"/> instance.
        /// </summary>
        public static implicit operator EncryptedString(string unencryptedValue)
        {
            // Every conversion from string runs real encryption, including the plain-string branch
            // of Equals(object).
            return EncryptedString.Encrypt(unencryptedValue);
        }

        /// <summary>
        /// Creates a <see cref="EncryptedString"/> instance from already encrypted value.
        /// </summary>
        /// <param name="encryptedValue">The already encrypted string.</param>
        /// <returns>New instance of the <see cref="EncryptedString"/> class.</returns>
        public static EncryptedString FromEncrypted(string encryptedValue)
        {
            // The value is stored unchecked; bad ciphertext only shows when TryDecrypt returns
            // false.
            return new EncryptedString(encryptedValue);
        }

        /// <summary>
        /// Encrypts the given string and creates a new <see cref="EncryptedString"/> instance.
        /// </summary>
        public static EncryptedString Encrypt(string unencryptedValue)
        {
            // StringEncryption.Encrypt passes null and empty through unchanged. Null then becomes
            // EncryptedNull, while empty stays empty and decrypts back to empty.
            return new EncryptedString(StringEncryption.Encrypt(unencryptedValue));
        }

        /// <summary>
        /// Try to decrypt value stored in the current instance of the <see cref="EncryptedString"/> class.
        /// </summary>
        /// <param name="unencryptedValue">Exposed unencrypted string.</param>
        /// <returns>True if the value was successfully decrypted, otherwise false.</returns>
        public bool TryDecrypt(out string unencryptedValue)
        {
            // Checked before decryption because the marker is not valid Base64, and
            // StringEncryption.TryDecrypt would report failure.
            if (EncryptedValue == EncryptedNull)
            {
                unencryptedValue = null;
                return true;
            }

            return StringEncryption.TryDecrypt(this.EncryptedValue, out unencryptedValue);
        }

        /// <summary>
        /// Implements the equality (==) comparison operator for <see cref="EncryptedString"/> instances.
        /// </summary>
        /// <remarks> This equals implement ordinal value comparison so it is possible to compare instances of the class without
        /// decrypting their current values. This is possible since <see cref="CA.Core.Security.Cryptography.StringEncryption.Encrypt"/> is not dependent on
        /// time, but only the setting of the DeprecatedMachineIdentifier.</remarks>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>True if the operands are equal, otherwise false.</returns>
        public static bool operator ==(EncryptedString left, EncryptedString right)
        {
            // object.Equals handles null on either side before calling the Equals(object)
            // override.
            return object.Equals(left, right);
        }

        /// <summary>
        /// Implements the inequality (!=) comparison operator for <see cref="EncryptedString"/> instances.
        /// </summary>
        /// <remarks> This equals implement ordinal value comparison so it is possible to compare instances of the class without
        /// decrypting their current values. This is possible since <see cref="CA.Core.Security.Cryptography.StringEncryption.Encrypt"/> is not dependent on
        /// time, but only the setting of the DeprecatedMachineIdentifier.</remarks>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>True if the operands are not equal, otherwise false.</returns>
        public static bool operator !=(EncryptedString left, EncryptedString right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <remarks> This equals implement ordinal value comparison so it is possible to compare instances of the class without
        /// decrypting their current values. This is possible since <see cref="CA.Core.Security.Cryptography.StringEncryption.Encrypt"/> is not dependent on
        /// time, but only the setting of the DeprecatedMachineIdentifier.</remarks>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>True if the current object is equal to the other parameter, otherwise false.</returns>
        public bool Equals(EncryptedString other)
        {
            if (other is null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            
            // Ordinal ciphertext comparison only matches equal plaintexts while StringEncryption
            // keeps one fixed key and IV. After OverrideDefaultEncryptionKey, values encrypted
            // before and after no longer compare equal.
            return string.Equals(this.EncryptedValue, other.EncryptedValue, StringComparison.Ordinal);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <remarks> This equals implement ordinal value comparison so it is possible to compare instances of the class without
        /// decrypting their current values. This is possible since <see cref="CA.Core.Security.Cryptography.StringEncryption.Encrypt"/> is not dependent on
        /// time, but only the setting of the DeprecatedMachineIdentifier.</remarks>
        /// <param name="obj">
        /// An object to compare with this object.
        /// Can either be an <see cref="EncryptedString"/> instance or a plain
        /// string instance, which is encrypted before comparing.
        /// </param>
        /// <returns>True if the current object is equal to the other parameter, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            var encObj = obj as EncryptedString;
            // A plain string is encrypted with the current default key first. So an instance
            // holding the encryption of "x" equals "x".
            return (encObj is not null && Equals(encObj)) || (obj is string encStr && Equals((EncryptedString)encStr));
        }
        
        private static readonly StringComparer OrdinalStringComparer = StringComparer.Ordinal;

        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            if (this.EncryptedValue == null)
            {
                return 0;
            }
            else
            {
                // Uses the same ordinal ciphertext as Equals(EncryptedString), so equal instances
                // produce equal hash codes.
                return this.EncryptedValue.GetHashCode(StringComparison.Ordinal);
            }
        }
    }
}
