/*
 * Holds a global overlay that can be shown or hidden, raising an event for each change.
 */
using UnityEngine;

public class SyranexUI : MonoBehaviour
{

    public delegate void SyranexUIToggleHandler(bool enabled);
    public event SyranexUIToggleHandler UIToggleEvent;

    public static SyranexUI Instance;
    /// <summary>
    /// The first instance to wake becomes Instance; later ones do not replace it.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private bool _uienabled = true;

    /// <summary>
    /// Shows or hides the overlay (this object) and tells the listeners.
    /// </summary>
    public void Toggle(bool enabled)
    {
        _uienabled = enabled;
        gameObject.SetActive(enabled);
        if (UIToggleEvent != null)
            UIToggleEvent(enabled);
    }

    public bool IsEnabled()
    {
        return _uienabled;
    }
}
