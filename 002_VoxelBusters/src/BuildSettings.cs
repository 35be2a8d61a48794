/*
 * Holds scene references for menus and build-specific UI, though only three of them are used here.
 * On Start it destroys the loading-screen overlay image, hides the UIController's game screen and
 * asks the UIController to begin loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class BuildSettings : MonoBehaviour {

    // Default false
    public static readonly bool syranexBuild = false;

    public GameObject mainMenuDisplay;
    public GameObject inGameTimerDisplay;
    public GameObject playDisplayVersionB;
    public GameObject levelSelectionGameObject;
    public RectTransform levelInformationGameObject;



    public GameObject loadingScreenStayImage;
    public GameObject gameScreenQuitButton;

    public GameObject syranexContainer;
    public UIScreen syranexRegistrationScreen;
    
    private void Awake()
    {

    }

    void Start () {

        Destroy(loadingScreenStayImage);

		// Start with loading screen

		
        UIController uiController = FindObjectOfType<UIController>();
        uiController.gameScreen.gameObject.SetActive(false);
        uiController.StartLoading();

    }

	
}
