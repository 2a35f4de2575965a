/*
 * Encrypts and decrypts strings with AES using PKCS7 padding; the text is UTF-16 and the
 * ciphertext travels as Base64. Key and IV come from PBKDF2 (SHA-256, 1000 rounds) over a secret
 * built from an embedded string and a salt constant, plus an optional private key. Without a
 * private key, one shared key and IV are derived once, lazily under a lock. With a private key,
 * they are derived again on every call. Null or empty input passes through unchanged in both
 * directions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Telvonex.Core.Logging;

namespace CA.Core.Security.Cryptography
{
	public static class InternalStringEncryption
	{
		private const string EncryptionSalt = "ENCRYPTION_SALT_PLACEHOLDER";

		/// <summary>
		/// Guards the lazy creation of the shared key and IV so concurrent first calls derive them
		/// only once.
		/// </summary>
		private static readonly object SyncRoot = new object();

		private static byte[] defaultKey;

		private static byte[] initializationVector;

		/// <summary>
		/// Key and IV are filled together by one derivation, so whichever property runs first also
		/// fills the other field.
		/// </summary>
		private static byte[] DefaultKey
		{
			get
			{
				lock (SyncRoot)
				{
					if (defaultKey == null)
					{
						(defaultKey, initializationVector) = BuildEncryptionKey();
					}
					return defaultKey;
				}
			}
		}

		private static byte[] DefaultInitializationVector
		{
			get
			{
				lock (SyncRoot)
				{
					if (initializationVector == null)
					{
						(defaultKey, initializationVector) = BuildEncryptionKey();
					}
					return initializationVector;
				}
			}
		}

		public static string Encrypt(string text, string privateKey = null)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			// A 32-byte key selects AES-256; the mode is AesManaged's default, CBC.
			using (var aes = new AesManaged
			{
				Padding = PaddingMode.PKCS7
			})
			{
				// The encryptor and decryptor must make the same private-key choice, or decryption
				// fails.
				byte[] key;
				byte[] initializationVector;
				if (!string.IsNullOrEmpty(privateKey))
				{
					(key, initializationVector) = BuildEncryptionKey(privateKey);
				}
				else
				{
					key = DefaultKey;
					initializationVector = DefaultInitializationVector;
				}

				ICryptoTransform transform = aes.CreateEncryptor(key, initializationVector);
				using (var memoryStream = new MemoryStream())
				using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
				{
					byte[] bytes = Encoding.Unicode.GetBytes(text);
					cryptoStream.Write(bytes, 0, bytes.Length);
					// Writes the final padded block; without it the last partial block would be
					// lost. Example: "abc" is 6 UTF-16 bytes, padded to 16, giving 24 Base64
					// characters.
					cryptoStream.FlushFinalBlock();
					cryptoStream.Clear();
					return Convert.ToBase64String(memoryStream.ToArray());
				}
			}
		}

		/// <summary>
		/// Returns false and null on bad Base64, a wrong key or bad padding, logging the cause at
		/// Info level.
		/// </summary>
		public static bool TryDecrypt(string text, out string decryptedText, string privateKey = null)
		{
			if (string.IsNullOrEmpty(text))
			{
				decryptedText = text;
				return true;
			}

			try
			{
				using (var aes = new AesManaged
				{
					Padding = PaddingMode.PKCS7
				})
				{
					byte[] key;
					byte[] initializationVector;
					if (!string.IsNullOrEmpty(privateKey))
					{
						(key, initializationVector) = BuildEncryptionKey(privateKey);
					}
					else
					{
						key = DefaultKey;
						initializationVector = DefaultInitializationVector;
					}

					ICryptoTransform transform = aes.CreateDecryptor(key, initializationVector);
					byte[] buffer = Convert.FromBase64String(text);
					using (var memoryStream = new MemoryStream(buffer))
					using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
					{
						// Plaintext is never longer than the padded ciphertext, so a buffer the
						// size of the ciphertext is large enough.
						var decryptedBuffer = new byte[buffer.Length];
						var decryptedByteCount = 0;
						int readCount;
						// Reads until the stream returns 0, because one Read may return fewer
						// bytes than are available.
						while ((readCount = cryptoStream.Read(decryptedBuffer, decryptedByteCount, decryptedBuffer.Length - decryptedByteCount)) > 0)
						{
							decryptedByteCount += readCount;
						}
						cryptoStream.Clear();
						decryptedText = Encoding.Unicode.GetString(decryptedBuffer, 0, decryptedByteCount);
						return true;
					}
				}
			}
			catch (Exception error) when (error.IsNotFatal())
			{
				Log.Info($"Unable to decrypt string: {error}");
				decryptedText = null;
				return false;
			}
		}

		/// <summary>
		/// Salting with the hash of only the secret's decimal length makes the salt fixed for a
		/// given secret. Example: a 40-character secret hashes the ASCII text "40".
		/// </summary>
		private static (byte[] Key, byte[] Iv) BuildEncryptionKey(string privateKey = null)
		{
			var scrambled = GetSecret("SCRAMBLED_SECRET_PLACEHOLDER");
			scrambled += EncryptionSalt;
			if (!string.IsNullOrEmpty(privateKey))
			{
				scrambled += privateKey;
			}

			var salt = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(scrambled.Length.ToString(CultureInfo.InvariantCulture)));
			var keyGenerator = new Rfc2898DeriveBytes(scrambled, salt, 1000, HashAlgorithmName.SHA256);
			// Key and IV are consecutive outputs of the same generator: the first 32 bytes, then
			// the next 16.
			var key = keyGenerator.GetBytes(32);
			var initializationVector = keyGenerator.GetBytes(16);
			return (key, initializationVector);
		}

		/// <summary>
		/// Walks the input keeping a countdown. While it is zero, a digit adds its value to the
		/// countdown and any other character is skipped. While it is positive, each character,
		/// digits included, is copied and the countdown drops by one. Example: "x2ab3" gives "ab".
		/// </summary>
		private static string GetSecret(string body)
		{
			var text = "";
			int count = 0;
			foreach (char t in body)
			{
				if (count > 0)
				{
					text += t.ToString();
					count--;
				}
				else if (int.TryParse(t.ToString(), out var c))
				{
					count += c;
				}
			}

			return text;
		}
	}
}
