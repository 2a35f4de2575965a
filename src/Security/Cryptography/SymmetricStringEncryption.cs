/*
 * Encrypts and decrypts strings with AES using one key per machine, stored as Base64 text in a
 * file under the common application data folder and cached in memory. Encrypt takes the key from
 * the cache or the file, or on first use generates one and saves it. Decrypt only ever reads an
 * existing key. Each result is the random IV followed by the ciphertext, all Base64-encoded, so
 * equal plaintexts encrypt differently. Null passes through both methods unchanged. A missing key
 * file in Decrypt, or a decryption failure while reading, yields an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Telvonex.Core.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace CA.Core.Security.Cryptography
{
   public static class SymmetricStringEncryption
   {
      private static readonly string FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                    "Example Vendor",
                                                                    "Device Manager Server");
      /// <summary>
      /// Holds the Base64 key text under the KeyFilePath entry, so later calls skip the file read.
      /// </summary>
      private static readonly MemoryCache Cache = new MemoryCache(new MemoryCacheOptions());

      /// <summary>
      /// Serializes Encrypt's check-then-create of the key, so concurrent first calls cannot each
      /// generate and save a different key.
      /// </summary>
      private static readonly object KeyLock = new object();

      public static string KeyFilePath => Path.Combine(FolderPath,"keyDB" );

      public static string Encrypt(string plainText)
      {
         if (plainText == null)
         {
            return plainText;
         }

         var aesProvider = Aes.Create();
         lock (KeyLock)
         {
            if (!Cache.TryGetValue(KeyFilePath, out string key))
            {
               if (File.Exists(KeyFilePath))
               {
                  key = ReadKeyFromFile();
               }
               else
               {
                  // First use on this machine: a fresh random key is generated and written to the
                  // file. Text encrypted with it can be decrypted only while that file keeps the
                  // same key.
                  aesProvider.GenerateKey();
                  key = Convert.ToBase64String(aesProvider.Key);
                  EnsureDirectoryExists(FolderPath);
                  SaveKeyToFile(key);
               }

               // Decoding the stored Base64 string means the key in use is exactly the text that
               // was saved and cached.
               aesProvider.Key = Convert.FromBase64String(key);
               Cache.Set(KeyFilePath, key);
            }
            else
            {
               aesProvider.Key = Convert.FromBase64String(key);
            }
         }

         // Decrypt leaves Mode and Padding at the Aes defaults, which are also CBC and PKCS7.
         aesProvider.Mode = CipherMode.CBC;
         aesProvider.Padding = PaddingMode.PKCS7;

         string encrypted;
         var plainData = Encoding.UTF8.GetBytes(plainText);

         using (var writeStream = new MemoryStream())
         {
            // The IV is written unencrypted ahead of the ciphertext, and Decrypt reads it back
            // from the front. For example, 5 UTF-8 bytes pad to one 16-byte block, giving 32 bytes
            // and 44 Base64 characters.
            writeStream.Write(aesProvider.IV, 0, aesProvider.IV.Length);
            using (var stream = new CryptoStream(writeStream, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
            {
               stream.Write(plainData, 0, plainData.Length);
               // FlushFinalBlock writes the padded last block before the buffer is read; reading
               // earlier would drop it.
               stream.FlushFinalBlock();

               encrypted = Convert.ToBase64String(writeStream.ToArray());
            }
         }
         return encrypted;
      }

      public static string Decrypt(string encrypted)
      {
         if (encrypted == null)
         {
            return encrypted;
         }

         var aesProvider = Aes.Create();
         // Decrypt takes no lock and never creates a key. A missing key file is logged and returns
         // an empty string.
         if (!Cache.TryGetValue(KeyFilePath, out string key))
         {
            if (!File.Exists(KeyFilePath))
            {
               Log.Error("Symmetric String Encryption Key not found");
               return String.Empty;
            }
            key = ReadKeyFromFile();
            Cache.Set(KeyFilePath, key);
         }

         // Only the IV length is taken from this Aes instance; the IV itself is read from the
         // start of the encrypted data.
         var aesIv = new byte[aesProvider.IV.Length];
         var aesKey = Convert.FromBase64String(key);
         var decoded = Convert.FromBase64String(encrypted);

         using (var readStream = new MemoryStream(decoded))
         {
            var remaining = aesIv.Length;
            var offset = 0;
            // Read may return fewer bytes than requested, so the loop repeats until the IV is
            // full. Input shorter than an IV stops the loop early and leaves the rest of aesIv
            // zero.
            while (remaining > 0)
            {
               var read = readStream.Read(aesIv, offset, remaining);
               if (read == 0)
               {
                  break;
               }
               offset += read;
               remaining -= read;
            }
            // The stream is now positioned past the IV, so only the remaining bytes are decrypted
            // with the stored key and the recovered IV.
            using (var stream = new CryptoStream(readStream, aesProvider.CreateDecryptor(aesKey, aesIv), CryptoStreamMode.Read))
            {
               try
               {
                  using (var reader = new StreamReader(stream))
                  {
                     // StreamReader decodes as UTF-8 by default, which matches the encoding
                     // Encrypt uses.
                     return reader.ReadToEnd();
                  }
               }
               catch (CryptographicException)
               {
                  // A wrong key or corrupted data surfaces here as a CryptographicException and is
                  // returned as an empty string. Callers therefore cannot tell it apart from an
                  // encrypted empty string.
                  return String.Empty;
               }
            }
         }
      }

      private static void EnsureDirectoryExists(string path)
      {
         Directory.CreateDirectory(path);
      }

      private static string ReadKeyFromFile()
      {
         return File.ReadAllText(KeyFilePath);
      }

      private static void SaveKeyToFile(string key)
      {
         File.WriteAllText(KeyFilePath, key);
      }
   }
}
