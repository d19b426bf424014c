using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace InfluxBackupWinForms
{
    /// <summary>
    /// AES-256-CBC for the profile's config.json.enc. The file is a random 16-byte IV followed by
    /// the cipher text; the key is derived from a fixed phrase of this program.
    /// </summary>
    public static class FileAesCrypto
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("InfluxBackupWinForms.config"));

        public static byte[] EncryptBytes(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        public static string DecryptFileToString(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (var ms = new MemoryStream(data, 16, data.Length - 16))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
