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
    }

    public void SetLoadPercentage(float percentage)
    {
    }

    public void FlashLoadText()
    {

    }

    public void ShowLoadText()
    {
        
    }
}
