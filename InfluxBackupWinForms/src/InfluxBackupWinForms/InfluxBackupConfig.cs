/*
 * Keeps per-profile InfluxDB backup settings as JSON in a folder beside the running assembly,
 * under InfluxDB/profiles/<profile>. Settings are stored either as a plain config.json or as
 * config.json.enc, whose bytes come from FileAesCrypto. Load prefers the encrypted file. When only
 * the plain file exists, Load reads it, writes an encrypted copy and deletes the plain file, so
 * later loads see only the encrypted form. Save writes only the encrypted form.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InfluxBackupWinForms
{
    /// <summary>
    /// Credentials for the server. The backup and restore code sends User and Password only when
    /// Mode is "password"; for any other Mode it sends Token.
    /// </summary>
    public class InfluxAuth
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        
        [JsonProperty("user")]
        public string User { get; set; }
        
        [JsonProperty("password")]
        public string Password { get; set; }
        
        [JsonProperty("mode")]
        public string Mode { get; set; } = "token";
    }

    public class InfluxBackupConfig
    {
        [JsonProperty("backup_dir")]
        public string BackupDir { get; set; }

        /// <summary>
        /// Resolves the folder from the executing assembly's location, so it depends on where the
        /// program is installed, not on the current directory. The profile name is joined as a path
        /// segment unchanged.
        /// </summary>
        private static string GetProfileDir(string profile)
        {
            string assemblyDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return System.IO.Path.Combine(assemblyDir, "InfluxDB", "profiles", profile);
        }

        public static string PlainConfigPath(string profile) => System.IO.Path.Combine(GetProfileDir(profile), "config.json");
        public static string EncryptedConfigPath(string profile) => System.IO.Path.Combine(GetProfileDir(profile), "config.json.enc");

        // 舊方法名稱相容
        public static string _GetConfigPath(string profile) => PlainConfigPath(profile);
        /// <summary>
        /// Maps to the encrypted path, while _GetConfigPath above maps to the plain one.
        /// </summary>
        public static string GetConfigPath(string profile) => EncryptedConfigPath(profile);

        public static bool ExistsPlain(string profile)
        {
            return System.IO.File.Exists(PlainConfigPath(profile));
        }

        /// <summary>
        /// Returns null when the file is missing. Properties absent from the JSON keep their
        /// initializer defaults, since Newtonsoft sets only the members it finds.
        /// </summary>
        public static InfluxBackupConfig LoadPlain(string profile)
        {
            string path = PlainConfigPath(profile);
            if (!System.IO.File.Exists(path)) return null;
            
            string json = System.IO.File.ReadAllText(path);
            return JsonConvert.DeserializeObject<InfluxBackupConfig>(json);
        }

        /// <summary>
        /// Creates the profile folder on first save and overwrites any existing config.json.
        /// </summary>
        public void SavePlain(string profile)
        {
            string path = PlainConfigPath(profile);
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
            
            string json = JsonConvert.SerializeObject(this, Formatting.Indented);
            System.IO.File.WriteAllText(path, json);
        }

        public static bool ExistsEncrypted(string profile)
        {
            return System.IO.File.Exists(EncryptedConfigPath(profile));
        }

        /// <summary>
        /// Returns null only when no encrypted file exists. Any exception from decryption or
        /// parsing propagates to the caller instead of falling back to the plain file.
        /// </summary>
        public static InfluxBackupConfig LoadEncrypted(string profile)
        {
            string path = EncryptedConfigPath(profile);
            if (!System.IO.File.Exists(path)) return null;


             string json = FileAesCrypto.DecryptFileToString(path);
             return JsonConvert.DeserializeObject<InfluxBackupConfig>(json);
        }

        /// <summary>
        /// Serializes to indented JSON, encodes it as UTF-8, and writes the bytes from
        /// FileAesCrypto.EncryptBytes over any existing file.
        /// </summary>
        public void SaveEncrypted(string profile)
        {
            string path = EncryptedConfigPath(profile);
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
            
            string json = JsonConvert.SerializeObject(this, Formatting.Indented);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
            byte[] encrypted = FileAesCrypto.EncryptBytes(data);
            System.IO.File.WriteAllBytes(path, encrypted);
        }

        // 舊方法名稱相容
        public static InfluxBackupConfig _Load(string profile) => LoadPlain(profile);
        public void _Save(string profile) => SavePlain(profile);

        /// <summary>
        /// Migration order matters: the encrypted copy is written before the plain file is deleted,
        /// so if SaveEncrypted throws, the plain settings are still on disk. When neither file
        /// exists the result is null.
        /// </summary>
        public static InfluxBackupConfig Load(string profile)
        {
            if (ExistsEncrypted(profile))
            {
                return LoadEncrypted(profile);
            }

            InfluxBackupConfig config = LoadPlain(profile);
            if (config != null)
            {
                config.SaveEncrypted(profile);
                System.IO.File.Delete(PlainConfigPath(profile));
            }
            return config;
        }

        /// <summary>
        /// An existing plain config.json is left in place, but Load ignores it from then on because
        /// the encrypted file exists.
        /// </summary>
        public void Save(string profile)
        {
            this.SaveEncrypted(profile);
        }

        /// <summary>
        /// These defaults apply to new profiles and to any key missing from a loaded file.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; } = "http://localhost:8086";

        [JsonProperty("org")]
        public string Org { get; set; } = "my-org";

        [JsonProperty("auth")]
        public InfluxAuth Auth { get; set; } = new InfluxAuth();

        [JsonProperty("window")]
        public string Window { get; set; } = "1d";

        /// <summary>
        /// Holds either the string "all" or an array of bucket names. Replace makes a value read
        /// from JSON take the place of the default token instead of being merged into it.
        /// </summary>
        [JsonProperty("buckets", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public JToken Buckets { get; set; } = JToken.Parse("\"all\"");

        [JsonProperty("backup")]
        public string Backup { get; set; } = "";

        [JsonProperty("restore")]
        public string Restore { get; set; } = "";

        [JsonProperty("scheduling")]
        public string Scheduling { get; set; } = "";

        [JsonProperty("ezuaq")]
        public string Ezuaq { get; set; } = "";

        [JsonProperty("exepath")]
        public string ExePath { get; set; } = "";

        [JsonProperty("scheduling_enable")]
        public string SchedulingEnable { get; set; } = "";

        /// <summary>
        /// "true" unlocks the connection fields of the form; the form saves "false".
        /// </summary>
        [JsonProperty("rentelin")]
        public string Rentelin { get; set; } = "";
    }
}
