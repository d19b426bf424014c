/*
 * Loads localized string tables from JSON files, layers them, and answers lookups by language code
 * and key. Load reads a base file, then applies one overlay file that overwrites entries and
 * another that only fills blank ones. BuildLanguages then gives every language the same full key
 * set and caches the result in languages, while layeredLanguages keeps the uncompleted merge for
 * TranslateWithFallbacks. Lookups load lazily on first use through GetMergedLanguages.
 * DetectLanguage picks a code from the saved setting, then the operating system cultures, then the
 * default code, and SaveLanguage and SaveSection write user choices and translations back to disk.
 */
using App.Strings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Records
{
    /// <summary>
    /// 語系字串來源為 Language.json 檔案。
    /// </summary>
    /// <remarks>
    /// 語言代碼格式：
    ///     [ISO 639-1 雙字母語系碼] + "-" + [ISO 3166-1 alpha-2 地區碼]
    ///     
    ///     範例：
    ///     English（美國） : en-US
    ///     
    ///     繁體中文（臺灣） : zh-TW
    ///     
    /// 系統語系的讀取來自於 LanguageSetting.json 檔案。
    /// 
    /// 語言的窮舉來自於 Language.json 檔案。
    /// </remarks>
    static class LanguageManager
    {
        /* <-----------------------------------------------------------------------------------------------------> */
        public const string LanguageFolderPath         = "./EZ-UAQ Utility System/";
        public const string LanguagePath               = LanguageFolderPath + "Language.json";
        public const string EnglishLanguagePath        = LanguageFolderPath + "EnglishLanguage.json";
        public const string CustomLanguagePath         = LanguageFolderPath + "LanguageCustom.json";
        public const string FactoryLanguagePath        = LanguageFolderPath + "Factory/Language.json";
        public const string LanguageSettingPath        = LanguageFolderPath + "LanguageSetting.json";
        public const string FactoryLanguageSettingPath = LanguageFolderPath + "Factory/LanguageSetting.json";
        public const string DefaultCulture             = "en-US";
        /* <-----------------------------------------------------------------------------------------------------> */
        private static JObject layeredLanguages; // 工廠 + 加掛 + 使用者 合併（執行期本體）
        private static JObject languages; // 補齊缺漏字串後的完整語系表
        /// <summary>
        /// Null after a load with no problems; otherwise one message per line, collected from the
        /// missing base file, migration failures and unparsable files during Load.
        /// </summary>
        public static string LoadErrors;
        /* <-----------------------------------------------------------------------------------------------------> */
        public static Newtonsoft.Json.Linq.JObject GetMergedLanguages()
        {
            // The first caller triggers Load and later calls return the same cached object, so
            // changes made on disk afterwards are not seen until Load runs again.
            if (languages == null) { Load(); }
            return languages;
        }

        public static void Load()
        {
            List<string> errors = new List<string>();

            // A missing base file is reported but not fatal: ReadJson then returns null and the
            // base becomes an empty object.
            if (!File.Exists(StringTable.GU())) { errors.Add(Path.GetFileName(StringTable.GU()) + StringTable.VG()); }
            // Migration runs before the reads so that any languages it copies into the overlay
            // file are picked up below.
            MigrateNewLanguages(errors);

            layeredLanguages = ReadJson(StringTable.GU(), errors) ?? new JObject();
            // The order sets precedence: this overlay overwrites base entries, and the next only
            // fills keys that are still missing or blank, so it never replaces text from the first
            // two.
            MergeLayer(layeredLanguages, ReadJson(StringTable.QR(), errors), true);
            MergeLayer(layeredLanguages, ReadJson(StringTable.Vg(), errors), false);
            // Completion runs on the finished merge, so every table gets keys that appear in any
            // layer.
            languages = BuildLanguages(layeredLanguages);

            LoadErrors = errors.Count > 0 ? string.Join(Environment.NewLine, errors) : null;
        }

        public static string Translate(string key)
        {
            return TranslateFrom(DefaultLanguageCode, key);
        }

        public static string TranslateFrom(string language, string key)
        {
            // An unknown or null language falls back to the default table; if even that is absent,
            // table is null and the key itself is returned.
            JObject table = GetMergedLanguages()[language ?? StringTable.LookupString17()] as JObject
                ?? GetMergedLanguages()[StringTable.LookupString17()] as JObject;
            string text = table?[key]?.ToString();
            // Empty text also yields the key, so a missing translation shows its key instead of
            // nothing.
            return !string.IsNullOrEmpty(text) ? text : key;
        }

        public static string TranslateWithFallbacks(string key, string primaryText, string secondaryText, string fallbackText)
        {
            return TranslateWithFallbacks(DefaultLanguageCode, key, primaryText, secondaryText, fallbackText);
        }

        public static string TranslateWithFallbacks(string language, string key, string primaryText, string secondaryText, string fallbackText)
        {
            // Checks layeredLanguages rather than languages because this path reads the raw merge,
            // where a key filled in by BuildLanguages would otherwise hide the caller's fallback
            // texts.
            if (layeredLanguages == null) { Load(); }

            string text = LookupRaw(language, key);
            if (text != null) { return text; }

            // Reached only when the raw table lacks the key: these two codes return the caller's
            // own texts without consulting the default table, and any other language tries the
            // default table's raw entry and then fallbackText.
            if (language == StringTable.gX()) { return primaryText; }
            if (language == StringTable.gw()) { return secondaryText; }

            return LookupRaw(StringTable.LookupString17(), key) ?? fallbackText;
        }

        /// <summary>
        /// 將翻譯字串以指定參數組裝呈現。
        /// </summary>
        public static string FormatOrFallback(string format, string fallbackFormat, params object[] args)
        {
            // A format with a placeholder beyond the arguments, e.g. "{2}" with two args, throws
            // FormatException, and the fallback format is used instead.
            try { return string.Format(format, args); }
            catch (FormatException) { return string.Format(fallbackFormat, args); }
        }

        /// <summary>
        /// 取得所有語系清單，包含語系識別碼與顯示名稱。
        /// </summary>
        public static List<KeyValuePair<string, string>> GetLanguageList()
        {
            // Order follows the property order of the merged tables; each display name comes from
            // the table's StringTable.LookupString24() entry, or from the code when that entry is
            // missing.
            return GetMergedLanguages().Properties()
                .Select(language => new KeyValuePair<string, string>(language.Name, language.Value[StringTable.LookupString24()]?.ToString() ?? language.Name))
                .ToList();
        }

        public static bool HasLanguage(string code)
        {
            // Checks the completed tables, so after loading the default code always counts as
            // present.
            return !string.IsNullOrEmpty(code) && GetMergedLanguages()[code] is JObject;
        }

        /// <summary>
        /// 依語系顯示名稱取得語系識別碼（如 en-US）。
        /// </summary>
        public static string FindLanguageCode(string name)
        {
            foreach (var entry in GetLanguageList())
            {
                // Uses exact, case-sensitive comparison; if two languages share a display name,
                // the first one in list order wins.
                if (entry.Value == name) { return entry.Key; }
            }

            return null;
        }

        public static string DetectLanguage()
        {
            string saved = ReadSavedLanguage();
            // A saved code is used only while it still names a loaded language; otherwise it is
            // ignored but left in the file.
            if (HasLanguage(saved)) { return saved; }

            // 套用作業系統語系；優先順序：UI 語系 > 一般 Culture
            foreach (CultureInfo culture in new CultureInfo[] { CultureInfo.CurrentUICulture, CultureInfo.CurrentCulture })
            {
                string matched = MatchCulture(culture);
                if (matched != null) { return matched; }
            }

            // When nothing matches, the default code is returned, which HasLanguage always accepts
            // after loading.
            return StringTable.LookupString17();
        }

        /// <summary>
        /// 依 CultureInfo.Name（如 zh-Hant-TW / zh-Hant-HK / zh-CN）比對語系。
        /// </summary>
        private static string MatchCulture(CultureInfo culture)
        {
            // Cultures such as the invariant culture have an empty name and never match.
            if (culture == null || string.IsNullOrEmpty(culture.Name)) { return null; }

            string name = culture.Name;

            // 完全相符
            if (HasLanguage(name)) { return name; }

            // 中文簡體／繁體判斷
            if (name.StartsWith(StringTable.VH(), StringComparison.OrdinalIgnoreCase))
            {
                // Any of these markers selects the StringTable.gX() code, and any other name with
                // the prefix selects StringTable.gw(); if the chosen code is not loaded, matching
                // goes on to the language-only step.
                bool isPrimaryVariant = name.IndexOf(StringTable.Vh(), StringComparison.OrdinalIgnoreCase) >= 0
                       || name.IndexOf(StringTable.VI(), StringComparison.OrdinalIgnoreCase) >= 0
                       || name.EndsWith(StringTable.Vi(), StringComparison.OrdinalIgnoreCase)
                       || name.EndsWith(StringTable.VJ(), StringComparison.OrdinalIgnoreCase)
                       || name.EndsWith(StringTable.Vj(), StringComparison.OrdinalIgnoreCase);

                string variant = isPrimaryVariant ? StringTable.gX() : StringTable.gw();
                if (HasLanguage(variant)) { return variant; }
            }

            // 僅主語系部分相符（如 pt-BR → pt-PT）
            string twoLetter = culture.TwoLetterISOLanguageName;
            foreach (JProperty language in GetMergedLanguages().Properties())
            {
                // Compares only the part before the first hyphen, and the first table in property
                // order wins, so with several same-language tables the result depends on file
                // order.
                if (language.Name.Split('-')[0].Equals(twoLetter, StringComparison.OrdinalIgnoreCase))
                {
                    return language.Name;
                }
            }

            return null;
        }

        private static string ReadSavedLanguage()
        {
            try
            {
                if (!File.Exists(StringTable.Qr())) { return null; }

                // A read or parse failure, or a missing property, yields null, which
                // DetectLanguage treats as no saved choice.
                return JObject.Parse(File.ReadAllText(StringTable.Qr()))[StringTable.LookupString24()]?.ToString();
            }
            catch (Exception) { return null; }
        }

        public static void SaveLanguage(string code)
        {
            // Replaces the whole file with a single property; write failures are swallowed, so the
            // choice is simply not kept.
            try { File.WriteAllText(StringTable.Qr(), new JObject { [StringTable.LookupString24()] = code }.ToString(Formatting.Indented)); }
            catch (Exception) { }
        }

        /// <summary>
        /// 將翻譯寫入 LanguageCustom.json（使用者層覆蓋）。
        /// </summary>
        public static void SaveSection(string language, Newtonsoft.Json.Linq.JObject section)
        {
            List<string> errors = new List<string>();
            JObject custom = ReadJson(StringTable.QR(), errors);
            // A parse error stops the save before writing, so an unreadable file is left as it is
            // rather than replaced.
            if (errors.Count > 0) { throw new InvalidDataException(string.Join(Environment.NewLine, errors)); }

            if (custom == null) { custom = new JObject(); }

            JObject target = custom;
            JObject overlay = new JObject();
            overlay.Add(language, section);
            // Overwrite mode: every key in section replaces the stored one and keys absent from
            // section stay; a language not yet in the file is copied in whole.
            MergeLayer(target, overlay, true);

            // Only the file changes here; the cached tables keep their old contents until Load
            // runs again.
            File.WriteAllText(StringTable.QR(), custom.ToString(Formatting.Indented));
        }

        /// <summary>
        /// 將尚未建立的新語系僅寫入使用者加掛檔（啟動時執行）。
        /// </summary>
        private static void MigrateNewLanguages(List<string> errors)
        {
            try
            {
                if (!File.Exists(StringTable.GU())) { return; }
                if (!File.Exists(StringTable.VK())) { return; } // 無英文範本時停止：無法分辨「已存在」與「新語系」

                JObject source = JObject.Parse(File.ReadAllText(StringTable.GU()));
                JObject english = JObject.Parse(File.ReadAllText(StringTable.VK()));
                JObject custom = File.Exists(StringTable.QR()) ? JObject.Parse(File.ReadAllText(StringTable.QR())) : new JObject();

                bool changed = false;
                foreach (JProperty language in source.Properties())
                {
                    // A language is copied only when neither of the other two files has it and its
                    // value is an object, so repeated runs add nothing twice and never overwrite
                    // user entries.
                    if (english[language.Name] == null && custom[language.Name] == null && language.Value is JObject)
                    {
                        custom[language.Name] = language.Value.DeepClone();
                        changed = true;
                    }
                }

                // The file is rewritten only when at least one language was added.
                if (changed) { File.WriteAllText(StringTable.QR(), custom.ToString(Formatting.Indented)); }
            }
            catch (Exception ex) { errors.Add(StringTable.Vk() + ex.Message); }
        }

        private static JObject ReadJson(string path, List<string> errors)
        {
            // A missing file returns null without an error, and callers treat null as an empty
            // layer.
            if (!File.Exists(path)) { return null; }

            try { return JObject.Parse(File.ReadAllText(path)); }
            catch (Exception ex)
            {
                errors.Add(Path.GetFileName(path) + StringTable.lC() + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 將覆蓋層語系合併進基底。覆寫模式寫入所有欄位；補充模式僅填入基底中
        /// 缺漏或空白的欄位。
        /// </summary>
        private static void MergeLayer(JObject target, JObject overlay, bool overwrite)
        {
            // A null overlay, from a missing or unparsable file, leaves target unchanged.
            if (overlay == null) { return; }

            foreach (JProperty language in overlay.Properties())
            {
                JObject overlayTable = language.Value as JObject;
                if (overlayTable == null) { continue; }

                JObject targetTable = target[language.Name] as JObject;
                if (targetTable == null)
                {
                    // 覆蓋含基底沒有的語系
                    target[language.Name] = overlayTable.DeepClone();
                    continue;
                }

                foreach (JProperty entry in overlayTable.Properties())
                {
                    // Example: if the target has "Title": "  " and the overlay has "Title":
                    // "Home", fill mode writes "Home" because whitespace counts as blank, while a
                    // non-blank target value is kept.
                    if (overwrite || IsBlank(targetTable[entry.Name])) { targetTable[entry.Name] = entry.Value.DeepClone(); }
                }
            }
        }

        /// <summary>
        /// 依所有語系出現過的鍵補齊缺漏字串；缺漏時依序回退預設語系與內建翻譯。
        /// </summary>
        private static JObject BuildLanguages(JObject layered)
        {
            JObject defaults = layered[StringTable.LookupString17()] as JObject;
            // The display-name key is always in the key set, so every built table has an entry for
            // it.
            List<string> keys = new List<string>() { StringTable.LookupString24() };

            if (defaults != null) { keys.AddRange(defaults.Properties().Select(property => property.Name)); }
            keys.AddRange(DefaultTranslations.Translations.Keys);

            foreach (JProperty language in layered.Properties())
            {
                if (language.Value is JObject) { keys.AddRange(((JObject)language.Value).Properties().Select(property => property.Name)); }
            }

            // Distinct keeps first-seen order: the display name, then the default table's keys,
            // then built-in keys, then other languages' extra keys.
            keys = keys.Distinct().ToList();

            JObject result = new JObject();
            List<string> codes = layered.Properties().Where(property => property.Value is JObject).Select(property => property.Name).ToList();

            // The default code always gets a table, even when no file defines it, built entirely
            // from fallbacks.
            if (!codes.Contains(StringTable.LookupString17())) { codes.Add(StringTable.LookupString17()); }

            foreach (string code in codes)
            {
                JObject source = layered[code] as JObject;
                JObject table = new JObject();

                foreach (string key in keys)
                {
                    string text = TextOf(source?[key]);

                    // The display name is resolved before the default table, so a language without
                    // its own name shows its code instead of inheriting the default language's
                    // name.
                    if (text == null && key == StringTable.LookupString24()) { text = code == StringTable.LookupString17() ? StringTable.LookupString30() : code; }
                    if (text == null) { text = TextOf(defaults?[key]); }
                    // As a last resort the built-in translation is used, or else the key with
                    // underscores turned into spaces, e.g. "Save_File" becomes "Save File".
                    if (text == null) { text = DefaultTranslations.Translations.TryGetValue(key, out string builtIn) ? builtIn : key.Replace('_', ' '); }

                    table[key] = text;
                }

                result[code] = table;
            }

            return result;
        }

        /// <summary>
        /// 單筆字串查詢：直接自合併後的分層語系取值，不經補齊。
        /// </summary>
        private static string LookupRaw(string language, string key)
        {
            if (string.IsNullOrEmpty(language)) { return null; }
            // A null layered table, an unknown language or a blank entry all give null.
            return TextOf((layeredLanguages?[language] as JObject)?[key]);
        }

        private static string TextOf(JToken token)
        {
            if (IsBlank(token)) { return null; }
            return token.ToString();
        }

        private static bool IsBlank(JToken token)
        {
            // Only null, JSON null and whitespace-only strings count as blank; numbers and other
            // tokens are kept and turned into text by ToString.
            return token == null || token.Type == JTokenType.Null
                || (token.Type == JTokenType.String && token.ToString().Trim().Length == 0);
        }
        /* <-----------------------------------------------------------------------------------------------------> */
        public static string DefaultLanguageCode = StringTable.LookupString17();
        /* <-----------------------------------------------------------------------------------------------------> */
    }
}
