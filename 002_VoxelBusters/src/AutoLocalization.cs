/*
 * On its first run, picks a Polyglot language from the device's system language, applies it, saves
 * that choice and stores a flag in the save game. Later runs skip detection and add a
 * SaveLanguagePreference component instead, which is left to restore the stored choice. Start is
 * the only entry point, and SetLocalization runs only on that first pass.
 */
using UnityEngine;

using Polyglot;
using UnityEngine.SceneManagement;



public class AutoLocalization : MonoBehaviour {

	// Use this for initialization
	void Start () {
		SaveGame saveGame = FindObjectOfType<SaveGame>();
		// A SaveGame must already be in the scene. A missing key reads as 0, so a fresh install
		// counts as not yet localized.
		if(saveGame.LoadKeyValueInt("auto_localization_done", 0) == 0)
        {
            Debug.Log("Setting localization automatically");
            SetLocalization();
            // This runs after SetLocalization so the saved preference is the language just
            // detected. The flag is written last, so detection repeats on the next launch if
            // anything before it fails.
            SaveLanguagePreference.SaveLocalization();
            saveGame.SetKeyValue("auto_localization_done", 1);
        } else
        {
            Debug.Log("Load saved localization");
            gameObject.AddComponent<SaveLanguagePreference>();
        }
	}

    private void SetLocalization()
    {

        // Any system language without a case below, such as Dutch or Unknown, leaves
        // SelectedLanguage at whatever Polyglot already holds.
        SystemLanguage l = Application.systemLanguage;

        switch (l)
        {
            case SystemLanguage.English:
                {
                    Localization.Instance.SelectedLanguage = Language.English;
                    break;
                }

            case SystemLanguage.German:
                {
                    Localization.Instance.SelectedLanguage = Language.German;
                    break;
                }

            case SystemLanguage.French:
                {
                    Localization.Instance.SelectedLanguage = Language.French;
                    break;
                }

            case SystemLanguage.Spanish:
                {
                    Localization.Instance.SelectedLanguage = Language.Spanish;
                    break;
                }

            case SystemLanguage.Portuguese:
                {
                    // Every Portuguese device gets the Brazilian variant, since SystemLanguage has
                    // only one Portuguese value.
                    Localization.Instance.SelectedLanguage = Language.Portuguese_Brazil;
                    break;
                }


            case SystemLanguage.Swedish:
                {
                    Localization.Instance.SelectedLanguage = Language.Swedish;
                    break;
                }

            case SystemLanguage.Polish:
                {
                    Localization.Instance.SelectedLanguage = Language.Polish;
                    break;
                }

            case SystemLanguage.Italian:
                {
                    Localization.Instance.SelectedLanguage = Language.Italian;
                    break;
                }

            case SystemLanguage.Finnish:
                {
                    Localization.Instance.SelectedLanguage = Language.Finnish;
                    break;
                }

            case SystemLanguage.Korean:
                {
                    Localization.Instance.SelectedLanguage = Language.Korean;
                    break;
                }

            case SystemLanguage.Russian:
                {
                    Localization.Instance.SelectedLanguage = Language.Russian;
                    break;
                }

            case SystemLanguage.Japanese:
                {
                    Localization.Instance.SelectedLanguage = Language.Japanese;
                    break;
                }

            case SystemLanguage.ChineseSimplified:
                {
                    Localization.Instance.SelectedLanguage = Language.Simplified_Chinese;
                    break;
                }

            case SystemLanguage.ChineseTraditional:
                {
                    Localization.Instance.SelectedLanguage = Language.Traditional_Chinese;
                    break;
                }

        }

        // Raises Polyglot's localize event so listeners refresh their text. It fires even when no
        // case matched and the language is unchanged.
        Localization.Instance.InvokeOnLocalize();
        Debug.Log("Automatic language set to: " + Localization.Instance.SelectedLanguage) ;

    }

}
