using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single load-screen holder. The first instance becomes INSTANCE for other scripts to call.
/// </summary>
public class SyranexLoadScreen : MonoBehaviour
{
    /// <summary>
    /// References to the UI
    /// </summary>
    public GameObject LoadScreenPanel;
    public WMG_Pie_Graph LoadingPie;
    public Text LoadText;
    public Text LoadDots;
    public Text ErrorText;

    /// <summary>
    /// Reference to the load screen manager
    /// </summary>
    public static SyranexLoadScreen INSTANCE;

    /// <summary>
    /// Starts at zero for each instance, since it is not static.
    /// </summary>
    private int _loadDotCount = 0;
    
    private void Awake()
    {
        if (INSTANCE == null)
        {
            INSTANCE = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of SyranexLoadScreen detected. Removing this one.");
            // Removes only the duplicate component, leaving its GameObject and UI references in
            // place.
            Destroy(this);
        }
    }

    public void ToggleLoadScreen(bool show)
    {
        LoadScreenPanel.SetActive(show);
    }

    /// <summary>
    /// The pie shows the loaded share (0 to 1) against the rest.
    /// </summary>
    public void SetLoadPercentage(float percentage)
    {
        LoadingPie.sliceValues = new List<float> { percentage, 1 - percentage };
    }

    /// <summary>
    /// Called every 0.1 s while waiting: the text blinks and the dots count up to three and start again.
    /// </summary>
    public void FlashLoadText()
    {
        LoadText.enabled = !LoadText.enabled;
        _loadDotCount = (_loadDotCount + 1) % 4;
        LoadDots.text = new string('.', _loadDotCount);
    }

    /// <summary>
    /// Ends the flashing: the text steady and the dots cleared.
    /// </summary>
    public void ShowLoadText()
    {
        LoadText.enabled = true;
        _loadDotCount = 0;
        LoadDots.text = string.Empty;
    }
}
