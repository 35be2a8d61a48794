using UnityEngine;

public class LevelMeter : Currency
{
    public LevelMeter()
    {
    }

    public static LevelMeter CreateComponent(GameObject targetGameObject, string meterName, float newDefaultValue = 0)
    {
        LevelMeter ownGameMeter = targetGameObject.AddComponent<LevelMeter>();
        ownGameMeter.currencyName = meterName;
        ownGameMeter.defaultValue = newDefaultValue;
        // Awake runs on AddComponent before the name and default are set, so it is called again
        // here to pick them up.
        ownGameMeter.Awake();
        return ownGameMeter;
    }
}
