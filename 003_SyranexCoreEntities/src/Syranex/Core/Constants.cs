using System;
using System.Collections.Generic;

namespace Syranex.Core
{
    public class Constants
    {
        public const string BackendAddress = "https://api.learning.example/productionv1/webresources";
        public const string Subject = "Math";
        public const string Error = "An error occured..";
        public const string NetworkError = "Please check your internet connection";
        public const string Checkmail = "Please check your email";

        public const string SyranexUserId = "syranex_userId";
        public const string SyranexPlayerId = "syranex_playerId";
        public const string SyranexStatCount = "syranex_statCount";
        public const string SyranexBaseSaved = "syranex_baseSaved";
        public const string SyranexStatsSaved = "syranex_statsSaved";

        /// <summary>
        /// Unknown names fall back to the "English" entry, so every input yields a code; a null
        /// name throws from ContainsKey.
        /// </summary>
        public static string GetLanguage(string systemLanguage)
        {
            if (ISOLanguages.ContainsKey(systemLanguage))
                return ISOLanguages[systemLanguage];
            return ISOLanguages["English"];
        }

        /// <summary>
        /// Built on first read of ISOLanguages and kept for the life of the process.
        /// </summary>
        private static Dictionary<string, string> _iosLanguages;

        public static Dictionary<string, string> ISOLanguages
        {
            get
            {
                // The null check is not locked, so two threads on first access can each build a
                // table; both hold the same entries.
                if (_iosLanguages == null)
                {
                    // Add throws on a duplicate key, so each system language name may appear only
                    // once in this list.
                    _iosLanguages = new Dictionary<string, string>();
                    _iosLanguages.Add("Afrikaans", "af");
                    _iosLanguages.Add("Arabic", "ar");
                    _iosLanguages.Add("Basque", "eu");
                    _iosLanguages.Add("Belarusian", "be");
                    _iosLanguages.Add("Bulgarian", "bg");
                    _iosLanguages.Add("Catalan", "ca");
                    _iosLanguages.Add("Chinese", "zh");
                    _iosLanguages.Add("Czech", "cs");
                    _iosLanguages.Add("Danish", "da");
                    _iosLanguages.Add("Dutch", "nl");
                    _iosLanguages.Add("English", "en");
                    _iosLanguages.Add("Estonian", "et");
                    _iosLanguages.Add("Faroese", "fo");
                    _iosLanguages.Add("Finnish", "fi");
                    _iosLanguages.Add("French", "fr");
                    _iosLanguages.Add("German", "de");
                    _iosLanguages.Add("Greek", "el");
                    _iosLanguages.Add("Hebrew", "he");
                    _iosLanguages.Add("Icelandic", "is");
                    _iosLanguages.Add("Indonesian", "id");
                    _iosLanguages.Add("Italian", "it");
                    _iosLanguages.Add("Japanese", "ja");
                    _iosLanguages.Add("Korean", "ko");
                    _iosLanguages.Add("Latvian", "lv");
                    _iosLanguages.Add("Lithuanian", "lt");
                    _iosLanguages.Add("Norwegian", "no");
                    _iosLanguages.Add("Polish", "pl");
                    _iosLanguages.Add("Portuguese", "pt");
                    _iosLanguages.Add("Romanian", "ro");
                    _iosLanguages.Add("Russian", "ru");
                    _iosLanguages.Add("Serbo-Croatian", "sh");
                    _iosLanguages.Add("Slovak", "sk");
                    _iosLanguages.Add("Slovenian", "sl");
                    _iosLanguages.Add("Spanish", "es");
                    _iosLanguages.Add("Swedish", "sv");
                    _iosLanguages.Add("Thai", "th");
                    _iosLanguages.Add("Turkish", "tr");
                    _iosLanguages.Add("Ukrainian", "uk");
                    _iosLanguages.Add("Vietnamese", "vi");
                    // Several names map to one code, so the mapping cannot be reversed.
                    _iosLanguages.Add("ChineseSimplified", "zh");
                    _iosLanguages.Add("ChineseTraditional", "zh");
                    // An "Unknown" system language maps to English, the same as an unlisted name.
                    _iosLanguages.Add("Unknown", "en");
                    _iosLanguages.Add("Hungarian", "hu");
                }
                return _iosLanguages;
            }
        }
    }
}
