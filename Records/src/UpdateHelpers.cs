using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using App.Strings;

namespace Records
{
    /// <summary>
    /// One '$'-separated definition: the first field is the name, each further field a
    /// "key#value" pair.
    /// </summary>
    public class DelimitedValueSet
    {
        public string Name;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static DelimitedValueSet Parse(string text)
        {
            string[] fields = text.Split('$');
            DelimitedValueSet set = new DelimitedValueSet { Name = fields[0] };
            foreach (string field in fields.Skip(1))
            {
                string[] pair = field.Split(new char[] { '#' }, 2);
                set.values[pair[0]] = pair.Length > 1 ? pair[1] : StringTable.LookupString23();
            }
            return set;
        }

        public bool HasValue(string key)
        {
            return values.TryGetValue(key, out string value) && !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The value of key read as a flag; missing or not a boolean is false.
        /// </summary>
        public bool B(string key)
        {
            return values.TryGetValue(key, out string value) && bool.TryParse(value, out bool flag) && flag;
        }
    }

    /// <summary>
    /// AES-256-CBC over UTF-8 text, Base64 out. The key is the SHA-256 of the key text and the
    /// mode number, the IV the MD5 of the IV text, so equal inputs give equal output.
    /// </summary>
    public class AesEncryptionDynamic
    {
        private readonly byte[] key;

        private readonly byte[] iv;

        public AesEncryptionDynamic(string key, int mode, string iv)
        {
            using (SHA256 sha = SHA256.Create())
            {
                this.key = sha.ComputeHash(Encoding.UTF8.GetBytes(key + mode));
            }
            using (MD5 md5 = MD5.Create())
            {
                this.iv = md5.ComputeHash(Encoding.UTF8.GetBytes(iv));
            }
        }

        public string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string Decrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }

    /// <summary>
    /// A started process and what runs when it exits.
    /// </summary>
    public class LaunchState
    {
        public Process Process;

        public Action OnCompleted;

        public void HandleDone(object sender, EventArgs e)
        {
            OnCompleted?.Invoke();
        }
    }

    /// <summary>
    /// An elevated process and what runs when it exits.
    /// </summary>
    public class ElevatedLaunchState
    {
        public Process Process;

        public Action OnClosed;

        public void HandleClose(object sender, EventArgs e)
        {
            OnClosed?.Invoke();
        }
    }

    /// <summary>
    /// Keeps a copy of the chosen files ('#'-separated) for one device in the LS1582 folder,
    /// each named "key, separator, file name".
    /// </summary>
    internal static class FileCopier
    {
        public static void A(string sources, string key)
        {
            FileVerifier.B(sources, StringTable.LookupString1582(), key);
        }
    }

    /// <summary>
    /// Copies the chosen files ('#'-separated) for one device into folder; false when one of
    /// them is missing or cannot be copied.
    /// </summary>
    internal static class FileVerifier
    {
        public static bool B(string sources, string folder, string key)
        {
            bool copied = true;
            foreach (string source in sources.Split('#'))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    File.Copy(source, Path.Combine(folder, key + StringTable.LookupString1118() + Path.GetFileName(source)), true);
                }
                catch (Exception)
                {
                    copied = false;
                }
            }
            return copied;
        }
    }
}
