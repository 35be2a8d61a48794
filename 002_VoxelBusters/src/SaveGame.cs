/*
 * A thin scene-singleton wrapper around PlayerPrefs. Each load helper returns the stored value
 * when the key exists. Otherwise it writes the default under that key and returns it, so reading a
 * key creates it. Save writes pending changes to disk, and RemoveSaveGame wipes every key and then
 * saves.
 */
using UnityEngine;

public class SaveGame : MonoBehaviour
{
    public static SaveGame instance;

    void Awake()
    {
        instance = this;
    }

    public void SetKeyValue(string keyName, float value)
    {
        PlayerPrefs.SetFloat(keyName, value);
    }

    public void SetKeyValue(string keyName, int value)
    {
        PlayerPrefs.SetInt(keyName, value);
    }

    public void SetKeyValue(string keyName, string value)
    {
        PlayerPrefs.SetString(keyName, value);
    }

    bool KeyExists(string keyName)
    {
        return PlayerPrefs.HasKey(keyName);
    }

    public float LoadKeyValueFloat(string keyName, float defaultValue = 0)
    {
        if (KeyExists(keyName))
            return PlayerPrefs.GetFloat(keyName);
        else
        {
            PlayerPrefs.SetFloat(keyName, defaultValue);
            return defaultValue;
        }
    }

    public int LoadKeyValueInt(string keyName, int defaultValue = 0)
    {
        if (KeyExists(keyName))
            return PlayerPrefs.GetInt(keyName);
        else
        {
            PlayerPrefs.SetInt(keyName, defaultValue);
            return defaultValue;
        }
    }

    public string LoadKeyValueString(string keyName, string defaultValue = "")
    {
        if (KeyExists(keyName))
            return PlayerPrefs.GetString(keyName);
        else
        {
            PlayerPrefs.SetString(keyName, defaultValue);
            return defaultValue;
        }
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }

    public void RemoveSaveGame()
    {
        // DeleteAll removes every PlayerPrefs key of the app, not just the keys written through
        // this class.
        PlayerPrefs.DeleteAll();
        Save();
    }
}
