/*
 * Sends Unity Analytics custom events and transactions. Each custom event is stamped with the app
 * version, a saved player ID and any key-value pairs added through AddExtraData. The player ID is
 * generated once in Start when none is saved.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;
using System;
using UnityEngine.Purchasing;


public class AnalyticsController : MonoBehaviour {

    [Serializable]
    public struct ExtraData {
        public string keyName;
        public System.Object data;
    }

    public static AnalyticsController instance;

    public List<ExtraData> extraData = new List<ExtraData>();

    private string playerId;
    private string playerIdLogin;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        playerId = SaveGame.instance.LoadKeyValueString("pid", string.Empty);
        if (playerId.Length == 0)
        {
            CreatePlayerID();
        }
    }

    private void CreatePlayerID() {
        // The ID is a UTC hour stamp followed by 18 characters picked at random from 36 uppercase
        // letters and digits.
        string newPlayerId = DateTime.UtcNow.ToString("yyyy:MM:dd:HH-");
        char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray();
        for (int i = 0; i < 18; i++) {
            newPlayerId += chars[UnityEngine.Random.Range(0, chars.Length)];
        }
        this.playerId = newPlayerId;
        SaveGame.instance.SetKeyValue("pid", this.playerId);
    }

    public void AddExtraData(string keyName, System.Object data) {
        ExtraData entry = new ExtraData();
        entry.keyName = keyName;
        entry.data = data;
        // Any entry with the same key is replaced, so each key is sent at most once per event.
        extraData.RemoveAll(item => item.keyName == keyName);
        extraData.Add(entry);
    }

    /**
        Unity Analytics: Custom event
    */
    public void CustomEvent(string eventName, IDictionary<string, object> dataDictionary) {
        // Debug builds send nothing, including the extra fields.
        if (Debug.isDebugBuild) {
            return;
        }

        // These keys are added into the caller's dictionary. If a key is already present, for
        // example on a second call with the same dictionary, Add throws.
        dataDictionary.Add("app_version", Application.version);
        dataDictionary.Add("pid", this.playerId);

        for (int i = 0; i < extraData.Count; i++) {
            dataDictionary.Add(extraData[i].keyName, extraData[i].data);
        }
        Analytics.CustomEvent(eventName, dataDictionary);
    }

    /**
        Unity Analytics: Transaction (IAP)
    */
    public void Transaction(string productId, decimal amount, string currency) {
        Analytics.Transaction(productId, amount, currency);
    }
}
