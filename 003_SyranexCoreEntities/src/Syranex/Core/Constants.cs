/*
 * Shared string constants plus a lookup from language names to two-letter codes. GetLanguage
 * consults the ISOLanguages table and falls back to the code stored under English. That table is
 * built lazily on the first read of the property and then reused.
 */
using System;
using System.Collections.Generic;

namespace Syranex.Core
{
    public class Constants
    {
        public const string BackendAddress = "https://api.learning.example/productionv1/webresources";
        public const string Subject = "Math";
        /// <summary>
        /// Message texts are const strings, so their values are compiled into every caller and
        /// changing them requires recompiling those callers.
        /// </summary>
        public const string Error = "An error occured..";
        public const string NetworkError = "Please check your internet connection";
        public const string Checkmail = "Please check your email";

        /// <summary>
        /// Key names kept as const strings, each value being a lowercase, prefixed form of its
        /// constant name.
        /// </summary>
        public const string SyranexUserId = "syranex_userId";
        public const string SyranexPlayerId = "syranex_playerId";
        public const string SyranexStatCount = "syranex_statCount";
        public const string SyranexBaseSaved = "syranex_baseSaved";
        public const string SyranexStatsSaved = "syranex_statsSaved";

        /// <summary>
        /// Lookup uses the exact key with the default ordinal comparer, so "German" returns "de"
        /// while "german" or any unlisted name returns "en". A null argument makes ContainsKey
        /// throw.
        /// </summary>
        public static string GetLanguage(string systemLanguage)
        {
            if (ISOLanguages.ContainsKey(systemLanguage))
                return ISOLanguages[systemLanguage];
            return ISOLanguages["English"];
        }

        /// <summary>
        /// Stays null until ISOLanguages is first read, then holds the single shared table.
        /// </summary>
        private static Dictionary<string, string> _isoLanguages;

        public static Dictionary<string, string> ISOLanguages
        {
            get
            {
                // The table is filled only once. Each key must appear once, since a repeated key
                // would make Add throw during that first access.
                if (_isoLanguages == null)
                {
                    _isoLanguages = new Dictionary<string, string>();
                    _isoLanguages.Add("Afrikaans", "af");
                    _isoLanguages.Add("Arabic", "ar");
                    _isoLanguages.Add("Basque", "eu");
                    _isoLanguages.Add("Belarusian", "be");
                    _isoLanguages.Add("Bulgarian", "bg");
                    _isoLanguages.Add("Catalan", "ca");
                    _isoLanguages.Add("Chinese", "zh");
                    _isoLanguages.Add("Czech", "cs");
                    _isoLanguages.Add("Danish", "da");
                    _isoLanguages.Add("Dutch", "nl");
                    _isoLanguages.Add("English", "en");
                    _isoLanguages.Add("Estonian", "et");
                    _isoLanguages.Add("Faroese", "fo");
                    _isoLanguages.Add("Finnish", "fi");
                    _isoLanguages.Add("French", "fr");
                    _isoLanguages.Add("German", "de");
                    _isoLanguages.Add("Greek", "el");
                    _isoLanguages.Add("Hebrew", "he");
                    _isoLanguages.Add("Icelandic", "is");
                    _isoLanguages.Add("Indonesian", "id");
                    _isoLanguages.Add("Italian", "it");
                    _isoLanguages.Add("Japanese", "ja");
                    _isoLanguages.Add("Korean", "ko");
                    _isoLanguages.Add("Latvian", "lv");
                    _isoLanguages.Add("Lithuanian", "lt");
                    _isoLanguages.Add("Norwegian", "no");
                    _isoLanguages.Add("Polish", "pl");
                    _isoLanguages.Add("Portuguese", "pt");
                    _isoLanguages.Add("Romanian", "ro");
                    _isoLanguages.Add("Russian", "ru");
                    _isoLanguages.Add("Serbo-Croatian", "sh");
                    _isoLanguages.Add("Slovak", "sk");
                    _isoLanguages.Add("Slovenian", "sl");
                    _isoLanguages.Add("Spanish", "es");
                    _isoLanguages.Add("Swedish", "sv");
                    _isoLanguages.Add("Thai", "th");
                    _isoLanguages.Add("Turkish", "tr");
                    _isoLanguages.Add("Ukrainian", "uk");
                    _isoLanguages.Add("Vietnamese", "vi");
                    // Several names share a code: Chinese, ChineseSimplified and
                    // ChineseTraditional all map to "zh". Unknown maps to "en", the same code
                    // GetLanguage falls back to.
                    _isoLanguages.Add("ChineseSimplified", "zh");
                    _isoLanguages.Add("ChineseTraditional", "zh");
                    _isoLanguages.Add("Unknown", "en");
                    // Entries are not alphabetical, but lookup does not depend on position, so new
                    // names can be appended anywhere.
                    _isoLanguages.Add("Hungarian", "hu");
                }
                return _isoLanguages;
            }
        }
    }
}
