/*
 * Holds one named currency amount plus an infinite flag, both saved in SaveGame under keys built
 * from currencyName. AddAmount, SetAmount and SetInfinite store their change and can fire the
 * currencyName_changed event. Listeners can then read GetAmount and GetLastChange.
 */
using UnityEngine;

public class Currency : MonoBehaviour {

    public string currencyName;
    public float defaultValue;

    protected bool isInfinite;
    protected SaveGame saveGame;

    protected float currencyAmount;

    protected EventDelegate currencyChangedDelegate;

    protected float lastChange = 0;

    /// <summary>
    /// currencyName must be set before this runs, because it builds the event name. Overrides must
    /// call this base method, or the change delegate stays null.
    /// </summary>
    protected virtual void Awake()
    {
        EventDelegateCreator eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
        currencyChangedDelegate = eventDelegateCreator.GetEventDelegate(currencyName + "_changed");
    }

    private void Start()
    {
        currencyAmount = SaveGame.instance.LoadKeyValueFloat(currencyName, defaultValue);

        if (SaveGame.instance.LoadKeyValueInt(currencyName + "_isInfinite", 0) == 0) {
            isInfinite = false;
        } else {
            isInfinite = true;
        }
    }

    public EventDelegate GetCurrencyChangedDelegate() {
        return this.currencyChangedDelegate;
    }

    public virtual void AddAmount(int howMany, bool dispatchEvent = true) {
        // While the currency is infinite, spending is ignored but gains still add to the hidden
        // stored amount. With 50 stored, AddAmount(-10) does nothing, and AddAmount(10) stores 60
        // while GetAmount still returns infinity.
        if (this.isInfinite && howMany < 0) {
            return;
        }

        this.currencyAmount += howMany;
        SaveGame.instance.SetKeyValue(this.currencyName, this.currencyAmount);
        SaveGame.instance.Save();

        this.lastChange = howMany;

        if (dispatchEvent) {
            this.CurrencyChanged();
        }
    }

    public virtual void SetAmount(float howMany, bool dispatchEvent = true) {
        if (this.isInfinite && howMany < this.currencyAmount) {
            return;
        }

        this.currencyAmount = howMany;
        SaveGame.instance.SetKeyValue(this.currencyName, this.currencyAmount);
        SaveGame.instance.Save();

        // Unlike AddAmount, this records the new total rather than the difference.
        this.lastChange = howMany;

        if (dispatchEvent) {
            this.CurrencyChanged();
        }
    }

    public virtual float GetAmount() {
        if (this.isInfinite) {
            return float.PositiveInfinity;
        }
        return this.currencyAmount;
    }

    public virtual void SetInfinite(bool newIsInfinite, bool dispatchEvent = true) {
        this.isInfinite = newIsInfinite;

        if (this.isInfinite) {
            SaveGame.instance.SetKeyValue(this.currencyName+"_isInfinite", 1);
        } else {
            SaveGame.instance.SetKeyValue(this.currencyName + "_isInfinite", 0);
        }

        // After the flag is toggled in either direction, listeners see infinity as the last
        // change.
        this.lastChange = float.PositiveInfinity;

        if (dispatchEvent) {
            this.CurrencyChanged();
        }
    }

    public virtual bool IsInfinite() {
        return this.isInfinite;
    }

    public float GetLastChange() {
        return this.lastChange;
    }

    private void CurrencyChanged() {
        this.currencyChangedDelegate.DispatchEvent();
    }
}
