/*
 * Turns status or category codes into display text and loads two dictionaries of localized strings
 * from a merged language object. LoadSource fills the languages field from LanguageManager, and
 * FillPrimaryStrings and FillSecondaryStrings read from it, so they need LoadSource first or they
 * fail and clear their loaded flag. ReadValue looks text up per language in a JObject that the
 * caller supplies, while ApplyLanguage picks fixed StringTable text. Both write the shared
 * currentText field, which ResolveLanguage returns. The nested StringLabels class holds label
 * strings that are used unqualified through the using static directive.
 */
using App.Strings;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using static Records.StringLoader.StringLabels;

namespace Records
{
    class StringLoader

    {
        /// <summary>
        /// Holds the merged language object set by LoadSource and stays null until then. Both fill
        /// methods index it as languages[language][key].
        /// </summary>
        private JObject languages;
        /// <summary>
        /// Backing field for PrimaryStrings, assigned only through its private setter.
        /// </summary>
        private Dictionary<string, string> primaryStrings;
        /// <summary>
        /// Backing field for SecondaryStrings, assigned only through its private setter.
        /// </summary>
        private Dictionary<string, string> secondaryStrings;
        /// <summary>
        /// Replaces languages with whatever LanguageManager.GetMergedLanguages returns. Calling it
        /// again refreshes the object used by later fill calls, but dictionaries that were already
        /// built keep their old values until they are filled again.
        /// </summary>
        public void LoadSource(string source)
        {
            languages = LanguageManager.GetMergedLanguages();
        }
        /// <summary>
        /// Picks one property under data[language] according to code, or for some codes asks
        /// LanguageManager to translate with fallbacks. The comparisons run in order and the first
        /// match wins. There is no try block, so if data has no entry for the language or the
        /// chosen key, the JObject indexer yields null and the following index or ToString call
        /// throws to the caller.
        /// </summary>
        public string ReadValue(Newtonsoft.Json.Linq.JObject data, string language, string code)
        {
            // An unknown language is replaced by the default language code from the table before
            // any lookup, so only the language, never the code, is changed here.
            if (!LanguageManager.HasLanguage(language))
            {
                language = StringTable.LookupString17();
            }
            // Codes are compared with ==, which is ordinal string equality in C#. A null code
            // matches none of the branches and ends in the final else.
            if (code == StringTable.LookupString994())
            {
                currentText = data[language][StringTable.LookupString2229()].ToString();
            }
            else if (code == StringTable.LookupString995())
            {
                currentText = data[language][StringTable.LookupString2231()].ToString();
            }
            else if (code == StringTable.LookupString996())
            {
                currentText = data[language][StringTable.LookupString2233()].ToString();
            }
            else if (code == StringTable.LookupString357())
            {
                currentText = data[language][StringTable.LookupString2235()].ToString();
            }
            else if (code == StringTable.LookupString1002())
            {
                // Several codes read keys that the fill methods also use. The key read here and
                // the one in the next branch are the same source keys that FillPrimaryStrings and
                // FillSecondaryStrings read for some of their entries.
                currentText = data[language][StringTable.LookupString2266()].ToString();
            }
            else if (code == StringTable.LookupString1003())
            {
                currentText = data[language][StringTable.LookupString2271()].ToString();
            }
            else if (code == StringTable.LookupString650())
            {
                currentText = data[language][StringTable.LookupString2268()].ToString();
            }
            else if (code == StringTable.LookupString1004())
            {
                currentText = data[language][StringTable.LookupString2291()].ToString();
            }
            else if (code == StringTable.LookupString901())
            {
                currentText = data[language][StringTable.LookupString2297()].ToString();
            }
            else if (code == StringTable.LookupString884())
            {
                currentText = data[language][StringTable.LookupString2323()].ToString();
            }
            else if (code == StringTable.LookupString997()
                || code == StringTable.LookupString998()
                || code == StringTable.LookupString999()
                || code == StringTable.LookupString1000()
                || code == StringTable.LookupString1001()
                || code == StringTable.LookupString1053())
            {
                currentText = currentText = data[language][StringTable.LookupString2299()].ToString();
            }
            else if (code == StringTable.LookupString1005())
            {
                currentText = data[language][StringTable.LookupString2361()].ToString();
            }
            else if (code == StringTable.LookupString2491())
            {
                currentText = data[language][StringTable.LookupString2355()].ToString();
            }
            else if (code == StringTable.LookupString1048())
            {
                // From here on, the text does not come from data at all. TranslateWithFallbacks
                // receives the language and four table keys and makes its own choice among them,
                // so the data argument does not affect these results.
                currentText = LanguageManager.TranslateWithFallbacks(language, StringTable.LookupString2439(), StringTable.LookupString2492(), StringTable.LookupString2493(), StringTable.LookupString2440());
            }
            else if (code == StringTable.LookupString1036() || code == StringTable.LookupString1079())
            {
                // The outer test admits two codes and this inner test separates them. Each gets
                // its own set of four keys.
                if (code == StringTable.LookupString1079())
                {
                    currentText = LanguageManager.TranslateWithFallbacks(language, StringTable.LookupString2441(), StringTable.LookupString2494(), StringTable.LookupString2495(), StringTable.LookupString2442());
                }
                else
                {
                    currentText = LanguageManager.TranslateWithFallbacks(language, StringTable.LookupString2443(), StringTable.LookupString2496(), StringTable.LookupString2497(), StringTable.LookupString2444());
                }
            }
            else if (code == StringTable.LookupString1081())
            {
                currentText = LanguageManager.TranslateWithFallbacks(language, StringTable.LookupString2447(), StringTable.LookupString2500(), StringTable.LookupString2501(), StringTable.LookupString2448());
            }
            else if (code == StringTable.LookupString1082())
            {
                currentText = LanguageManager.TranslateWithFallbacks(language, StringTable.LookupString2449(), StringTable.LookupString2502(), StringTable.LookupString2503(), StringTable.LookupString2450());
            }
            else if (code == StringTable.LookupString1080())
            {
                currentText = LanguageManager.TranslateWithFallbacks(language, StringTable.LookupString2445(), StringTable.LookupString2498(), StringTable.LookupString2499(), StringTable.LookupString2446());
            }
            else
            {
                // Any code that matched nothing, including null, reads one default key from data
                // for the language.
                currentText = data[language][StringTable.LookupString2227()].ToString();
            }
            // The result also stays in currentText until the next ReadValue or ApplyLanguage call
            // overwrites it.
            return currentText;
        }
        /// <summary>
        /// Delegates to ApplyLanguage and returns what it stored, so the result depends only on
        /// code. The language argument is not passed on.
        /// </summary>
        public string ResolveLanguage(string language, string code)
        {
            this.ApplyLanguage(code);
            return currentText;
        }

        /// <summary>
        /// Maps a code to fixed StringTable text without consulting any language data. It handles
        /// fewer codes than ReadValue: the codes that ReadValue sends to TranslateWithFallbacks,
        /// plus three others (LookupString884, LookupString1053 and LookupString2491), have no
        /// branch here and get the default text.
        /// </summary>
        public void ApplyLanguage(string code)
        {
            // The result is written only to currentText. Callers read it back through
            // ResolveLanguage.
            if (code == StringTable.LookupString994())
            {
                currentText = StringTable.LookupString2230();
            }
            else if (code == StringTable.LookupString995())
            {
                currentText = StringTable.LookupString2232();
            }
            else if (code == StringTable.LookupString996())
            {
                currentText = StringTable.LookupString2234();
            }
            else if (code == StringTable.LookupString357())
            {
                currentText = StringTable.LookupString2236();
            }
            else if (code == StringTable.LookupString1002())
            {
                currentText = StringTable.LookupString583();
            }
            else if (code == StringTable.LookupString1003())
            {
                currentText = StringTable.LookupString585();
            }
            else if (code == StringTable.LookupString650())
            {
                currentText = StringTable.LookupString2269();
            }
            else if (code == StringTable.LookupString1004())
            {
                currentText = StringTable.LookupString2504();
            }
            else if (code == StringTable.LookupString997()
                || code == StringTable.LookupString998()
                || code == StringTable.LookupString999()
                || code == StringTable.LookupString1000()
                || code == StringTable.LookupString1001())
            {
                currentText = StringTable.LookupString2505();
            }
            else if (code == StringTable.LookupString901())
            {
                currentText = StringTable.LookupString2506();
            }
            else if (code == StringTable.LookupString1005())
            {
                currentText = StringTable.LookupString2362();
            }
            else
            {
                currentText = StringTable.LookupString2228();
            }
        }
        /// <summary>
        /// Null until the first successful FillPrimaryStrings call. Callers should check
        /// PrimaryLoaded before using it.
        /// </summary>
        public Dictionary<string, string> PrimaryStrings
        {
            get { return primaryStrings; }
            private set { primaryStrings = value; }
        }

        /// <summary>
        /// Builds a new dictionary in which each table key maps to languages[language][sourceKey].
        /// For most entries the source key equals the dictionary key, and the first three entries
        /// read different source keys. The whole collection initializer has to finish before the
        /// assignment runs, so a failure leaves the previous dictionary in place.
        /// </summary>
        public void FillPrimaryStrings(string language)
        {
            try
            {
                // Any missing language or key makes the indexer chain throw a
                // NullReferenceException, and a repeated dictionary key would make Add throw an
                // ArgumentException. The catch below absorbs both, so the dictionary is filled
                // either completely or not at all.
                PrimaryStrings = new Dictionary<string, string>
                {
                    {StringTable.LookupString730(),languages[language][StringTable.LookupString2285()].ToString()},
                    {StringTable.LookupString731(),languages[language][StringTable.LookupString2287()].ToString()},
                    {StringTable.LookupString713(),languages[language][StringTable.LookupString2289()].ToString()},
                    {StringTable.LookupString733(),languages[language][StringTable.LookupString733()].ToString()},

                    {StringTable.LookupString734(),languages[language][StringTable.LookupString734()].ToString()},
                    {StringTable.LookupString735(),languages[language][StringTable.LookupString735()].ToString()},
                    {StringTable.LookupString736(),languages[language][StringTable.LookupString736()].ToString()},
                    {StringTable.LookupString732(),languages[language][StringTable.LookupString732()].ToString()},
                    {StringTable.LookupString806(),languages[language][StringTable.LookupString806()].ToString()},
                    {StringTable.LookupString741(),languages[language][StringTable.LookupString741()].ToString()},
                    {StringTable.LookupString738(),languages[language][StringTable.LookupString738()].ToString()},
                    {StringTable.LookupString739(),languages[language][StringTable.LookupString739()].ToString()},
                    {StringTable.LookupString740(),languages[language][StringTable.LookupString740()].ToString()},
                    {StringTable.LookupString742(),languages[language][StringTable.LookupString742()].ToString()},
                    {StringTable.LookupString743(),languages[language][StringTable.LookupString743()].ToString()},
                    {StringTable.LookupString744(),languages[language][StringTable.LookupString744()].ToString()},
                    {StringTable.LookupString745(),languages[language][StringTable.LookupString745()].ToString()},
                    {StringTable.LookupString746(),languages[language][StringTable.LookupString746()].ToString()},
                    {StringTable.LookupString747(),languages[language][StringTable.LookupString747()].ToString()},
                    {StringTable.LookupString748(),languages[language][StringTable.LookupString748()].ToString()},
                    {StringTable.LookupString262(),languages[language][StringTable.LookupString262()].ToString()},
                    {StringTable.LookupString749(),languages[language][StringTable.LookupString749()].ToString()},
                    {StringTable.LookupString750(),languages[language][StringTable.LookupString750()].ToString()},
                    {StringTable.LookupString751(),languages[language][StringTable.LookupString751()].ToString()},
                    {StringTable.LookupString752(),languages[language][StringTable.LookupString752()].ToString()},
                    {StringTable.LookupString753(),languages[language][StringTable.LookupString753()].ToString()},
                    {StringTable.LookupString754(),languages[language][StringTable.LookupString754()].ToString()},
                    {StringTable.LookupString755(),languages[language][StringTable.LookupString755()].ToString()},
                    {StringTable.LookupString756(),languages[language][StringTable.LookupString756()].ToString()},
                    {StringTable.LookupString757(),languages[language][StringTable.LookupString757()].ToString()},
                    {StringTable.LookupString758(),languages[language][StringTable.LookupString758()].ToString()},
                    {StringTable.LookupString163(),languages[language][StringTable.LookupString163()].ToString()},
                    {StringTable.LookupString759(),languages[language][StringTable.LookupString759()].ToString()},
                    {StringTable.LookupString760(),languages[language][StringTable.LookupString760()].ToString()},
                    {StringTable.LookupString761(),languages[language][StringTable.LookupString761()].ToString()},
                    {StringTable.LookupString263(),languages[language][StringTable.LookupString263()].ToString()},
                    {StringTable.LookupString762(),languages[language][StringTable.LookupString762()].ToString()},
                    {StringTable.LookupString763(),languages[language][StringTable.LookupString763()].ToString()},
                    {StringTable.LookupString764(),languages[language][StringTable.LookupString764()].ToString()},
                    {StringTable.LookupString164(),languages[language][StringTable.LookupString164()].ToString()},
                    {StringTable.LookupString737(),languages[language][StringTable.LookupString737()].ToString()},
                    {StringTable.LookupString765(),languages[language][StringTable.LookupString765()].ToString()},
                    {StringTable.LookupString766(),languages[language][StringTable.LookupString766()].ToString()},
                    {StringTable.LookupString767(),languages[language][StringTable.LookupString767()].ToString()},
                    {StringTable.LookupString768(),languages[language][StringTable.LookupString768()].ToString()},
                    {StringTable.LookupString769(),languages[language][StringTable.LookupString769()].ToString()},
                    {StringTable.LookupString770(),languages[language][StringTable.LookupString770()].ToString()},
                    {StringTable.LookupString771(),languages[language][StringTable.LookupString771()].ToString()},
                    {StringTable.LookupString772(),languages[language][StringTable.LookupString772()].ToString()},
                    {StringTable.LookupString773(),languages[language][StringTable.LookupString773()].ToString()},
                    {StringTable.LookupString774(),languages[language][StringTable.LookupString774()].ToString()},
                    {StringTable.LookupString775(),languages[language][StringTable.LookupString775()].ToString()},
                    {StringTable.LookupString776(),languages[language][StringTable.LookupString776()].ToString()},
                    {StringTable.LookupString777(),languages[language][StringTable.LookupString777()].ToString()},
                    {StringTable.LookupString778(),languages[language][StringTable.LookupString778()].ToString()},
                    {StringTable.LookupString779(),languages[language][StringTable.LookupString779()].ToString()},
                    {StringTable.LookupString780(),languages[language][StringTable.LookupString780()].ToString()},
                    {StringTable.LookupString781(),languages[language][StringTable.LookupString781()].ToString()},
                    {StringTable.LookupString782(),languages[language][StringTable.LookupString782()].ToString()},
                    {StringTable.LookupString784(),languages[language][StringTable.LookupString784()].ToString()},
                    {StringTable.LookupString783(),languages[language][StringTable.LookupString783()].ToString()},
                    {StringTable.LookupString125(),languages[language][StringTable.LookupString125()].ToString()},
                    {StringTable.LookupString785(),languages[language][StringTable.LookupString785()].ToString()},
                    {StringTable.LookupString786(),languages[language][StringTable.LookupString786()].ToString()},
                    {StringTable.LookupString787(),languages[language][StringTable.LookupString787()].ToString()},
                    {StringTable.LookupString788(),languages[language][StringTable.LookupString788()].ToString()},
                    {StringTable.LookupString789(),languages[language][StringTable.LookupString789()].ToString()},
                    {StringTable.LookupString790(),languages[language][StringTable.LookupString790()].ToString()},
                    {StringTable.LookupString810(),languages[language][StringTable.LookupString810()].ToString()},
                    {StringTable.LookupString350(),languages[language][StringTable.LookupString350()].ToString()},
                    {StringTable.LookupString791(),languages[language][StringTable.LookupString791()].ToString()},
                    {StringTable.LookupString792(),languages[language][StringTable.LookupString792()].ToString()},
                    {StringTable.LookupString793(),languages[language][StringTable.LookupString793()].ToString()},
                    {StringTable.LookupString794(),languages[language][StringTable.LookupString794()].ToString()},
                    {StringTable.LookupString795(),languages[language][StringTable.LookupString795()].ToString()},
                    {StringTable.LookupString796(),languages[language][StringTable.LookupString796()].ToString()},
                    {StringTable.LookupString797(),languages[language][StringTable.LookupString797()].ToString()},
                    {StringTable.LookupString798(),languages[language][StringTable.LookupString798()].ToString()},
                    {StringTable.LookupString799(),languages[language][StringTable.LookupString799()].ToString()},
                    {StringTable.LookupString800(),languages[language][StringTable.LookupString800()].ToString()},
                    {StringTable.LookupString801(),languages[language][StringTable.LookupString801()].ToString()},
                    {StringTable.LookupString802(),languages[language][StringTable.LookupString802()].ToString()},
                    {StringTable.LookupString803(),languages[language][StringTable.LookupString803()].ToString()},
                    {StringTable.LookupString807(),languages[language][StringTable.LookupString807()].ToString()},
                    {StringTable.LookupString804(),languages[language][StringTable.LookupString804()].ToString()},
                    {StringTable.LookupString805(),languages[language][StringTable.LookupString805()].ToString()},
                };
                // Set only after the assignment above has succeeded.
                PrimaryLoaded = true;
            }
            catch
            {
                // Every exception is swallowed. The only signal of failure is this flag, and
                // PrimaryStrings keeps whatever it held before, which is null if no fill has ever
                // succeeded.
                PrimaryLoaded = false;
            }

        }
        /// <summary>
        /// Null until the first successful FillSecondaryStrings call. Callers should check
        /// SecondaryLoaded before using it.
        /// </summary>
        public Dictionary<string, string> SecondaryStrings
        {
            get { return secondaryStrings; }
            private set { secondaryStrings = value; }
        }
        /// <summary>
        /// Shared by ReadValue and ApplyLanguage. Until one of them runs, it holds this initial
        /// table text, and ResolveLanguage always calls ApplyLanguage first, so it never returns
        /// the initial value.
        /// </summary>
        private string currentText = StringTable.LookupString23();
        /// <summary>
        /// These flags start as true, so they report success even before any fill has run and while
        /// the dictionaries are still null. IsReady is not written by any method in this class.
        /// </summary>
        public bool PrimaryLoaded = true;
        public bool IsReady = true;
        public bool SecondaryLoaded = true;
        /// <summary>
        /// Follows the same all-or-nothing pattern as FillPrimaryStrings, but more of its entries
        /// read a source key that differs from their own key. The LookupString676 and
        /// LookupString677 entries both read LookupString2214, so they always hold equal text. The
        /// LookupString713 entry reads the same source key as its counterpart in PrimaryStrings.
        /// </summary>
        public void FillSecondaryStrings(string language)
        {
            try
            {
                // A missing language, a missing source key, or a repeated key jumps straight to
                // the catch below and leaves SecondaryStrings unchanged.
                SecondaryStrings = new Dictionary<string, string>
                {
                    {StringTable.LookupString669(),languages[language][StringTable.LookupString669()].ToString()},
                    
                    {StringTable.LookupString670(),languages[language][StringTable.LookupString2216()].ToString()},
            
                    {StringTable.LookupString671(),languages[language][StringTable.LookupString2260()].ToString()},
                    {StringTable.LookupString672(),languages[language][StringTable.LookupString24()].ToString()},
                    {StringTable.LookupString673(),languages[language][StringTable.LookupString2206()].ToString()},
             
                    {StringTable.LookupString674(),languages[language][StringTable.LookupString2208()].ToString()},
                    {StringTable.LookupString675(),languages[language][StringTable.LookupString2210()].ToString()},
                    {StringTable.LookupString676(),languages[language][StringTable.LookupString2214()].ToString()},
                    {StringTable.LookupString677(),languages[language][StringTable.LookupString2214()].ToString()},
                    {StringTable.LookupString678(),languages[language][StringTable.LookupString2207()].ToString()},
                    {StringTable.LookupString679(),languages[language][StringTable.LookupString2212()].ToString()},
                    {StringTable.LookupString680(),languages[language][StringTable.LookupString2217()].ToString()},
                    {StringTable.LookupString681(),languages[language][StringTable.LookupString2219()].ToString()},
                    {StringTable.LookupString682(),languages[language][StringTable.LookupString118()].ToString()},
                    {StringTable.LookupString683(),languages[language][StringTable.LookupString99()].ToString()},
                    {StringTable.LookupString724(),languages[language][StringTable.LookupString2221()].ToString()},
                    {StringTable.LookupString684(),languages[language][StringTable.LookupString2222()].ToString()},
                    {StringTable.LookupString685(),languages[language][StringTable.LookupString2224()].ToString()},
                    {StringTable.LookupString686(),languages[language][StringTable.LookupString686()].ToString()},
                    {StringTable.LookupString687(),languages[language][StringTable.LookupString2225()].ToString()},
                    {StringTable.LookupString688(),languages[language][StringTable.LookupString688()].ToString()},
                    {StringTable.LookupString689(),languages[language][StringTable.LookupString689()].ToString()},
                    {StringTable.LookupString690(),languages[language][StringTable.LookupString690()].ToString()},
                    {StringTable.LookupString691(),languages[language][StringTable.LookupString691()].ToString()},
                    {StringTable.LookupString692(),languages[language][StringTable.LookupString692()].ToString()},
                    {StringTable.LookupString693(),languages[language][StringTable.LookupString693()].ToString()},
                    {StringTable.LookupString694(),languages[language][StringTable.LookupString694()].ToString()},
                    {StringTable.LookupString695(),languages[language][StringTable.LookupString695()].ToString()},
                    {StringTable.LookupString696(),languages[language][StringTable.LookupString696()].ToString()},
                    {StringTable.LookupString697(),languages[language][StringTable.LookupString697()].ToString()},
                    {StringTable.LookupString698(),languages[language][StringTable.LookupString698()].ToString()},
                    {StringTable.LookupString699(),languages[language][StringTable.LookupString699()].ToString()},
                    {StringTable.LookupString700(),languages[language][StringTable.LookupString700()].ToString()},
                    {StringTable.LookupString267(),languages[language][StringTable.LookupString267()].ToString()},
                    {StringTable.LookupString701(),languages[language][StringTable.LookupString701()].ToString()},
                    {StringTable.LookupString702(),languages[language][StringTable.LookupString702()].ToString()},
                    {StringTable.LookupString703(),languages[language][StringTable.LookupString703()].ToString()},
                    {StringTable.LookupString704(),languages[language][StringTable.LookupString704()].ToString()},
                    {StringTable.LookupString705(),languages[language][StringTable.LookupString705()].ToString()},
                    {StringTable.LookupString706(),languages[language][StringTable.LookupString706()].ToString()},
                    {StringTable.LookupString707(),languages[language][StringTable.LookupString707()].ToString()},
                    {StringTable.LookupString265(),languages[language][StringTable.LookupString265()].ToString()},
                    {StringTable.LookupString266(),languages[language][StringTable.LookupString266()].ToString()},
                    {StringTable.LookupString708(),languages[language][StringTable.LookupString708()].ToString()},
                    {StringTable.LookupString709(),languages[language][StringTable.LookupString709()].ToString()},
                    {StringTable.LookupString710(),languages[language][StringTable.LookupString710()].ToString()},
                    {StringTable.LookupString711(),languages[language][StringTable.LookupString711()].ToString()},
                    {StringTable.LookupString712(),languages[language][StringTable.LookupString712()].ToString()},
                    {StringTable.LookupString713(),languages[language][StringTable.LookupString2289()].ToString()},
                    {StringTable.LookupString714(),languages[language][StringTable.LookupString2271()].ToString()},
                    {StringTable.LookupString715(),languages[language][StringTable.LookupString715()].ToString()},
                    {StringTable.LookupString716(),languages[language][StringTable.LookupString716()].ToString()},
                    {StringTable.LookupString717(),languages[language][StringTable.LookupString717()].ToString()},
                    {StringTable.LookupString718(),languages[language][StringTable.LookupString718()].ToString()},
                    {StringTable.LookupString719(),languages[language][StringTable.LookupString2263()].ToString()},
                    {StringTable.LookupString726(),languages[language][StringTable.LookupString2277()].ToString()},
                    {StringTable.LookupString727(),languages[language][StringTable.LookupString2279()].ToString()},
                     {StringTable.LookupString728(),languages[language][StringTable.LookupString2281()].ToString()},
                    {StringTable.LookupString720(),languages[language][StringTable.LookupString2282()].ToString()},
                    {StringTable.LookupString264(),languages[language][StringTable.LookupString264()].ToString()},
                };
                // Reached only when the whole dictionary was built and assigned.
                SecondaryLoaded = true;
            }
            catch
            {
                // Failure is recorded only in this flag. SecondaryStrings keeps its earlier value.
                SecondaryLoaded = false;
            }
        }

        /// <summary>
        /// Public static fields that each read one StringTable entry when the type is first
        /// initialized. They are not readonly, so any code can reassign them.
        /// </summary>
        public static class StringLabels
        {
            public static string Label01 = StringTable.LookupString2261();
            public static string Label02 = StringTable.LookupString3051();
            public static string Label03 = StringTable.LookupString3052();
            public static string Label04 = StringTable.LookupString1970();
            public static string Label05 = StringTable.LookupString2206();
            public static string Label06 = StringTable.LookupString2209();
            public static string Label07 = StringTable.LookupString2211();
            /// <summary>
            /// Label08 and Label09 are read from the same table entry, so they start with equal
            /// values.
            /// </summary>
            public static string Label08 = StringTable.LookupString2215();
            public static string Label09 = StringTable.LookupString2215();
            public static string Label10 = StringTable.LookupString2218();
            public static string Label11 = StringTable.LookupString2220();
            public static string Label12 = StringTable.LookupString3053();
            public static string Label13 = StringTable.LookupString2237();
            public static string Label14 = StringTable.LookupString1952();
            public static string Label15 = StringTable.LookupString1953();
            public static string Label16 = StringTable.LookupString2239();
            public static string Label17 = StringTable.LookupString2240();
            public static string Label18 = StringTable.LookupString2241();
            public static string Label19 = StringTable.LookupString2238();
            public static string Label20 = StringTable.LookupString2242();
            public static string Label21 = StringTable.LookupString2243();
            public static string Label22 = StringTable.LookupString2245();
            public static string Label23 = StringTable.LookupString2244();
            public static string Label24 = StringTable.LookupString3054();
            public static string Label25 = StringTable.LookupString2247();
            public static string Label26 = StringTable.LookupString2248();
            public static string Label27 = StringTable.LookupString3055();
            public static string Label28 = StringTable.LookupString3056();
            public static string Label29 = StringTable.LookupString2251();
            public static string Label30 = StringTable.LookupString2252();
            public static string Label31 = StringTable.LookupString2253();
            public static string Label32 = StringTable.LookupString2254();
            public static string Label33 = StringTable.LookupString2255();
            public static string Label34 = StringTable.LookupString2257();
            public static string Label35 = StringTable.LookupString3057();
            public static string Label36 = StringTable.LookupString2259();
            public static string Label37 = StringTable.LookupString2264();
            public static string Label38 = StringTable.LookupString2262();
            public static string Label39 = StringTable.LookupString1183();
            public static string Label40 = StringTable.LookupString3058();
            public static string Label41 = StringTable.LookupString2256();
            public static string Label42 = StringTable.LookupString2270();
            public static string Label43 = StringTable.LookupString3059();
            public static string Label44 = StringTable.LookupString3060();
            public static string Label45 = StringTable.LookupString2275();
            public static string Label46 = StringTable.LookupString3061();
            public static string Label47 = StringTable.LookupString2284();
            public static string Label48 = StringTable.LookupString2293();
            public static string Label49 = StringTable.LookupString2294();
            /// <summary>
            /// Label50 and Label51 are also read from one shared table entry.
            /// </summary>
            public static string Label50 = StringTable.LookupString2295();
            public static string Label51 = StringTable.LookupString2295();
            public static string Label52 = StringTable.LookupString2296();
            public static string Label53 = StringTable.LookupString629();
            public static string Label54 = StringTable.LookupString3062();
        }


    }

}
