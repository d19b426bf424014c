using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Records
{
    /// <summary>
    /// AES helper that turns strings into Base64 text of the form IV + ciphertext, and back again.
    /// </summary>
    internal class AesCrypto
    {
        #region Lazy initialization and accessors

        /// <summary>
        /// Lazy&lt;T&gt; uses its default thread-safe mode, so the key is derived once per process
        /// even when several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<byte[]> lazyKey = new Lazy<byte[]>(() => GenerateKey());

        /// <summary>
        /// Generates the AES encryption key by combining pieces of key material
        /// and passing them through PBKDF2. The key is generated on first use.
        /// </summary>
        private static byte[] GenerateKey()
        {
            byte[] salt1 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] salt2 = GetSalt2();
            byte[] salt3 = GetSalt3();

            // PBKDF2 with 100000 iterations is slow by design. Caching the result in lazyKey keeps
            // that cost to one call.
            using (var pdb = new Rfc2898DeriveBytes(salt1.Concat(salt2).Concat(salt3).ToArray(), GetSaltBytes(), 100000))
            {
                return pdb.GetBytes(32); // 32 bytes key for AES-256
            }
        }

        /// <summary>
        /// Returns the second chunk of salt for key derivation.
        /// </summary>
        private static byte[] GetSalt2() => new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Returns the third chunk of salt for key derivation.
        /// </summary>
        private static byte[] GetSalt3() => new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Returns the final salt used in PBKDF2.
        /// </summary>
        private static byte[] GetSaltBytes() => new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Provides access to the lazily generated AES encryption key.
        /// </summary>
        private static byte[] GetKey()
        {
            return lazyKey.Value;
        }

        #endregion

        #region Encryption & Decryption Methods

        /// <summary>
        /// Encrypts plain text into a Base64 string by prepending a random IV + ciphertext.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                // Set encryption key
                aes.Key = GetKey();

                // Generate a random IV
                aes.GenerateIV();

                // Create encryptor using the current key and IV
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // Worked example: the 3-byte UTF-8 text "abc" pads to one 16-byte block. With
                    // the 16-byte IV that makes 32 bytes, which is 44 Base64 characters.
                    byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                    byte[] encryptedBytes = encryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);

                    // Prepend the IV to the encrypted data
                    byte[] combined = new byte[aes.IV.Length + encryptedBytes.Length];
                    // The IV is stored as the first 16 bytes. Decrypt depends on this exact
                    // layout.
                    Buffer.BlockCopy(aes.IV, 0, combined, 0, aes.IV.Length);
                    Buffer.BlockCopy(encryptedBytes, 0, combined, aes.IV.Length, encryptedBytes.Length);

                    return Convert.ToBase64String(combined);
                }
            }
        }

        /// <summary>
        /// Decrypts a Base64 string by extracting the IV (first 16 bytes) and then decrypting
        /// the remaining bytes. Returns the original plain text.
        /// </summary>
        public static string Decrypt(string base64CipherText)
        {
            using (Aes aes = Aes.Create())
            {
                // Decode Base64 string to bytes
                byte[] combinedBytes = Convert.FromBase64String(base64CipherText);

                // First 16 bytes = IV
                byte[] iv = new byte[16];
                // Remaining bytes = actual encrypted data
                byte[] cipherBytes = new byte[combinedBytes.Length - 16];

                // Input that decodes to fewer than 16 bytes fails when the cipher array is
                // created, before any decryption. Malformed Base64 throws a FormatException.
                Buffer.BlockCopy(combinedBytes, 0, iv, 0, 16);
                Buffer.BlockCopy(combinedBytes, 16, cipherBytes, 0, cipherBytes.Length);

                 // Set the key and IV
                aes.Key = GetKey();
                // The IV and key must match the ones Encrypt used. A mismatch usually makes
                // TransformFinalBlock throw on the padding check.
                aes.IV = iv;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Decrypt the data
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    // Output is read as UTF-8, the same encoding Encrypt used.
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        #endregion

        #region Eager Initialization Call

        /// <summary>
        /// Ensures the key is materialized before the class is first used.
        /// </summary>
        public static void PreloadKey()
        {
            // Simply referencing lazyKey.Value will trigger generation
            var _ = lazyKey.Value;
        }

        #endregion
    }
}
