using UnityEngine;

/// <summary>
/// Shows one menu screen at a time and remembers the one before it. Loading starts from
/// BuildSettings: the first fade covers it, the main screen is put up under the fade, and uiReady
/// is set once the fade has cleared.
/// </summary>
public class UIController : MonoBehaviour
{
	public static UIController instance;

	public UIScreen mainScreen;
	public UIScreen gameScreen;
	public UIScreen noLivesScreen;
	public UIScreen offerScreen;

	public UIScreen currentScreen { get; private set; }
	public UIScreen previousScreen { get; private set; }

	public bool uiReady { get; private set; }

	void Awake()
	{
		instance = this;
	}

	public void StartLoading()
	{
		StartCoroutine(GameController.instance.FadeScreenWhileLoading(LoadingCallbackStart, LoadingCallbackStartLastMoment));
	}

	void LoadingCallbackStart()
	{
		SwitchScreen(mainScreen);

		// The fade waits for this flag before it clears.
		GameController.instance.SetLoadingCallbackReady(true);
	}

	void LoadingCallbackStartLastMoment()
	{
		uiReady = true;
	}

	/// <summary>
	/// The new screen is hidden first when it is already active, so showing it always raises its
	/// enable event. Switching to the current screen keeps the previous one.
	/// </summary>
	public void SwitchScreen(UIScreen newScreen)
	{
		if (currentScreen != null)
			currentScreen.gameObject.SetActive(false);

		if (currentScreen != newScreen)
			previousScreen = currentScreen;

		currentScreen = newScreen;
		newScreen.gameObject.SetActive(false);
		newScreen.gameObject.SetActive(true);
	}

	public void ShowPreviousScreen()
	{
		if (previousScreen != null)
			SwitchScreen(previousScreen);
	}

	/// <summary>
	/// Hides the current screen and leaves it current, so the next switch does not remember it as
	/// previous when it switches back to it.
	/// </summary>
	public void CloseCurrentWindow()
	{
		if (currentScreen != null)
			currentScreen.gameObject.SetActive(false);
	}
}
