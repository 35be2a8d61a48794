// Stand-in for the Polyglot localization library (namespace Polyglot), plain: the texts come from the data file the
// game ships, Resources/Localization.json ({"KEY": {"English": "...", "German": "..."}}), read through the engine's
// Resources; a key without a text in the selected language falls back to English, then to the key itself.
// The chosen language is kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Polyglot
{
    public enum Language
    {
        English, German, French, Spanish, Portuguese_Brazil, Swedish, Polish, Italian, Finnish,
        Korean, Russian, Japanese, Simplified_Chinese, Traditional_Chinese
    }

    public class Localization
    {
        static Localization instance;
        public static Localization Instance => instance ??= new Localization();
        /// <summary>Engine.Reset: texts re-read, language back to English.</summary>
        #pragma warning disable CA2255 // the stand-in hooks its reset into the engine when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void HookReset() { Engine.ResetHooks += () => instance = null; }

        readonly Dictionary<string, Dictionary<string, string>> texts;

        Localization()
        {
            TextAsset data = Resources.Load<TextAsset>("Localization");
            texts = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(data.text);
        }

        public Language SelectedLanguage { get; set; } = Language.English;

        /// <summary>Raised by InvokeOnLocalize: listeners refresh their texts.</summary>
        public event Action Localize;

        public void InvokeOnLocalize() { Localize?.Invoke(); }

        public static string Get(string key)
        {
            Localization l = Instance;
            if (!l.texts.TryGetValue(key, out var byLanguage)) return key;
            if (byLanguage.TryGetValue(l.SelectedLanguage.ToString(), out var text) && !string.IsNullOrEmpty(text)) return text;
            return byLanguage.TryGetValue(Language.English.ToString(), out text) ? text : key;
        }
    }

    /// <summary>Keeps the chosen language across launches: SaveLocalization stores it, the component restores it when it wakes.</summary>
    public class SaveLanguagePreference : MonoBehaviour
    {
        const string Key = "Polyglot.SelectedLanguage";

        public static void SaveLocalization()
        {
            PlayerPrefs.SetString(Key, Localization.Instance.SelectedLanguage.ToString());
            PlayerPrefs.Save();
        }

        void Awake()
        {
            if (PlayerPrefs.HasKey(Key) && Enum.TryParse(PlayerPrefs.GetString(Key), out Language language))
            {
                Localization.Instance.SelectedLanguage = language;
                Localization.Instance.InvokeOnLocalize();
            }
        }
    }
}
