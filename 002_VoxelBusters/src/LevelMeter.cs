/*
 * Adds a named Currency-derived meter component to a GameObject, sets its name and default value,
 * then calls Awake explicitly once both are set.
 */
using UnityEngine;

public class LevelMeter : Currency
{
    public LevelMeter()
    {
    }

    public static LevelMeter CreateComponent(GameObject targetGameObject, string meterName, float newDefaultValue = 0)
    {
        LevelMeter levelMeter = targetGameObject.AddComponent<LevelMeter>();
        levelMeter.currencyName = meterName;
        levelMeter.defaultValue = newDefaultValue;
        levelMeter.Awake();
        return levelMeter;
    }
}
