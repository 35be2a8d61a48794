/*
 * Shows a localized insane-difficulty warning only until the load_warning_shown flag is stored:
 * the first enable sets it to 1, and every later enable destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class InsaneDifficultyText : MonoBehaviour {
    void Awake() {
        Text currentText = GetComponentInChildren<Text>();
        currentText.text = Polyglot.Localization.Get("MENU_LABEL_WARNING") + "!\n" + Polyglot.Localization.Get("MENU_DIFFICULTY") + ":\n" + Polyglot.Localization.Get("MENU_DIFFICULTY_INSANE");
    }

    void OnEnable() {
        SaveGame saveGame = FindObjectOfType<SaveGame>();

        if (saveGame.LoadKeyValueInt("load_warning_shown", 0) == 1) {
            Destroy(gameObject);
        }
        else {
            saveGame.SetKeyValue("load_warning_shown", 1);
        }
    }
}
