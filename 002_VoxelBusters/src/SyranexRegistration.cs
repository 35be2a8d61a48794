/*
 * Drives the account and player-profile screens. It logs in, signs up or skips sign-up through a
 * UserRegistration component that it adds to its own GameObject on first need, then walks a new or
 * edited player through gender, grade and nickname panels before sending the profile. Each action
 * that talks to that component first calls SetupUserRegistrationScreen. Most of those actions also
 * set a shared loading flag through SetLoading, which locks the inputs until the component reports
 * a load-state change back. Messages from the component are routed to whichever panel is showing,
 * and a stored player id in PlayerPrefs sends returning users straight to the Mathlab screens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Syranex.Core.Entities;
using Syranex.LearningAPI.UI;
using Syranex.LearningAPI.BusinessLogicLayer;

public class SyranexRegistration : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, and used by other scripts to reach this one.
    /// </summary>
    public static SyranexRegistration INSTANCE = null;

	public GameObject RegisterUserPanel;
	public GameObject NicknamePanel;
	public GameObject GenderPanel;
	public GameObject GradePanel;
	public GameObject MathlabPanel;
	public GameObject MenuPanel;
	public GameObject AlertPanel;
	public GameObject ForgotPasswordPanel;
	public InputField EmailField;
	public InputField PasswordField;
	public InputField NicknameField;
	public Toggle MaleToggle;
	public Toggle FemaleToggle;
	public Toggle Grade1Toggle;
	public Toggle Grade2Toggle;
	public Toggle Grade3Toggle;
	public Toggle Grade4Toggle;
	public Toggle Grade5Toggle;
	public Button BackNicknameButton;
	public Button NextNicknameButton;
	public Button NextGenderButton;
	public Button NextGradeButton;
	public Button LoginButton;
	public Button ForgotPasswordButton;
	public Button SignUpButton;
	public Button SkipSignUpButton;
	public Button SkipGenderButton;
	public Button ResetPasswordButton;
    public Text AlertMessageText;
	public Text AlertHeaderText;
	public GameObject PlayerAlertPanel;
	public Text AlertPlayerMessageText;
	public Text AlertPlayerHeaderText;
	public InputField ForgotPasswordField;

	private Syranex.LearningAPI.UI.UserRegistration userRegistrationScreen;
	private QuestionManager _questionManager;
	private SyranexStatistics _statistics;

	/// <summary>
	/// Set to true in Start only in portrait mode when width divided by height exceeds 0.68;
	/// nothing in this class sets it back to false.
	/// </summary>
	public static bool WIDERES = false;

	/// <summary>
	/// Passed on to RegisterNewPlayer and UpdatePlayer; it changes only through SetCameFromMathlab,
	/// which EditPlayerProfile calls with true.
	/// </summary>
	private bool cameFromMathlab = false;
	/// <summary>
	/// Makes RegisterPlayer send UpdatePlayer instead of RegisterNewPlayer, and RegisterPlayer
	/// clears it after one use.
	/// </summary>
	private bool editingPlayer = false;
    /// <summary>
    /// Read by EnableButtons, so login and sign-up stay disabled while a request is running.
    /// </summary>
    private bool _loading = false;

    public Image ScreenShotImage;

	void Awake() {
        if(INSTANCE == null)
        {
            INSTANCE = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of SyranexRegistration detected. Removing this one.");
            // Destroy(this) removes just this component and leaves the duplicate GameObject in
            // place.
            Destroy(this);
        }
    }


    void Start () {
		var width = Screen.width;
		var height = Screen.height;
		

		// Example: 1080x1920 gives 0.5625 and leaves WIDERES false, while 1536x2048 gives 0.75 and
		// sets it.
		if(this.GetComponent<SyranexVisualHintCreator>().IsPortraitMode)
        {

			if(((float)width/(float)height) > 0.68f)
            {
				WIDERES = true;
			}
        }


        // The first call creates and sets up the UserRegistration component. When that succeeds,
        // the second call in the if below finds the component already there and returns true, so
        // the handlers get hooked up.
        SetupUserRegistrationScreen();
		_questionManager = new QuestionManager();
		// Keeps this object, and the registration component added to it, alive across scene loads.
		DontDestroyOnLoad (gameObject);
		if (SetupUserRegistrationScreen()) {
			userRegistrationScreen.ShowErrorMessage += ShowErrorMessage;
			// SetLoading doubles as the load-state handler, so the component's LoadStateChanged
			// event is the path by which inputs are unlocked after a request.
			userRegistrationScreen.LoadStateChanged += SetLoading;
			userRegistrationScreen.ShowPickGenderScreen += ShowPickGenderScreen;
		}

		// GetFloat returns 0 when the key is missing, so a first run starts the question download;
		// a stored value of 2 or more skips it.
		if (PlayerPrefs.GetFloat ("syranex_baseSaved") < 2) {
			PlayerPrefs.SetFloat ("syranex_baseSaved", 0);
			_questionManager.DownLoad (this,SyranexLoadScreen.INSTANCE.ErrorText);
		}
        // A returning user with a stored player id skips the login panel and goes to the Mathlab
        // load screen.
        if(RegisterUserPanel.activeSelf && !String.IsNullOrEmpty(PlayerPrefs.GetString("syranex_playerId")))
        {
            RegisterUserPanel.SetActive(false);
            GetComponent<SyranexMathlab>().ShowLoadScreenForMathlab();
        }
		// SetLoading calls Start again if this field is still null, so every step above may run a
		// second time.
		_statistics = GetComponent<SyranexStatistics>();

		SkipGenderButton.gameObject.SetActive (false);

	}
    public void ShowSyranex()
    {
        // Does nothing while a question is on screen; otherwise a stored player id picks Mathlab
        // over the login panel.
        if (!GetComponent<SyranexQuestions>().QuestionPanel.activeSelf)
        {
            if (!String.IsNullOrEmpty(PlayerPrefs.GetString("syranex_playerId")))
            {
                RegisterUserPanel.SetActive(false);
                GetComponent<SyranexMathlab>().ShowMathlabPanel();
            }
            else
            {
                RegisterUserPanel.SetActive(true);
            }
        }
    }

	/// <summary>
	/// Called through the component's ShowPickGenderScreen event; it swaps the login panel for the
	/// first step of the profile flow.
	/// </summary>
	public void ShowPickGenderScreen () {
		Debug.Log ("Show pick gender screen");
        RegisterUserPanel.SetActive (false);
        GenderPanel.SetActive (true);
	}

	/// <summary>
	/// Handler for the component's ShowErrorMessage event. The message goes to the first active
	/// panel among login, nickname and the statistics update-user panel, checked in that order, and
	/// it is dropped if none of them is showing. With isError false the header is left blank.
	/// </summary>
	private void ShowErrorMessage(string errorMsg, bool isError)
	{
        if(RegisterUserPanel.activeSelf)
        {
            AlertPanel.SetActive(true);
            // The forgot-password panel and the skip button are hidden so they do not sit over the
            // alert; HideErrorPanel brings the skip button back.
            ForgotPasswordPanel.SetActive(false);
            SkipSignUpButton.gameObject.SetActive(false);
			if (isError)
				AlertHeaderText.text = "Error";
			else
				AlertHeaderText.text = String.Empty;
            AlertMessageText.text = errorMsg;
        }
        else if (NicknamePanel.activeSelf)
        {
            PlayerAlertPanel.SetActive(true);
			if (isError)
				AlertPlayerHeaderText.text = "Error";
			else
				AlertPlayerHeaderText.text = String.Empty;
            AlertPlayerMessageText.text = errorMsg;
        }
        else if(_statistics.UpdateUserPanel.activeSelf)
        {
            _statistics.AlertPanel.SetActive(true);
            _statistics.BackButton.gameObject.SetActive(false);
			if (isError)
				_statistics.AlertHeaderText.text = "Error";
			else
				_statistics.AlertHeaderText.text = String.Empty;
            _statistics.AlertMessageText.text = errorMsg;
        }
    }

    public void ShowForgotPasswordPanel()
    {
		// Acts as a toggle: a second press closes the panel through HideForgotPasswordPanel.
		if (!ForgotPasswordPanel.activeSelf) {
			ForgotPasswordPanel.SetActive (true);
			AlertPanel.SetActive (false);
			SkipSignUpButton.gameObject.SetActive (false);
		} else {
			HideForgotPasswordPanel ();
		}
		SyranexAudioManager.Instance.Play("buttonclick");
    }

	public void HideForgotPasswordPanel()
	{
		ForgotPasswordPanel.SetActive(false);
		// The skip button returns only when neither the alert nor the forgot-password panel is
		// open; HideErrorPanel keeps the same rule from the other side.
		if(! AlertPanel.activeSelf)
		{
			SkipSignUpButton.gameObject.SetActive(true);
		}
	}

		public void HideErrorPanel()
	{
		AlertPanel.SetActive(false);
		if(! ForgotPasswordPanel.activeSelf)
		{
			SkipSignUpButton.gameObject.SetActive(true);
		}
		SyranexAudioManager.Instance.Play("buttonclick");
	}

    public void HidePlayerErrorPanel()
    {
        PlayerAlertPanel.SetActive(false);
    }

    public void SkipSignup()
    {
		if (SetupUserRegistrationScreen()) {
			Debug.Log ("STARTING SKIP SIGN UP");
			// Loading is set before the call. If it came after, a synchronous
			// LoadStateChanged(false) from the component would be overwritten and the inputs would
			// stay locked.
			SetLoading(true);
			Debug.Log ("SET LOADING DONE");
			userRegistrationScreen.SkipSignup();
			Debug.Log ("SKIP SIGN UP DONE");
            SyranexAudioManager.Instance.Play("buttonclick");
		}
    }

    /// <summary>
    /// Clears every profile choice so that values from an earlier edit do not carry over into a new
    /// player, and marks the next RegisterPlayer as a new player.
    /// </summary>
    public void StartCreatingNewPlayer()
    {
        editingPlayer = false;
        NicknameField.text = string.Empty;
        HidePlayerErrorPanel();
        Grade1Toggle.isOn = false;
        Grade2Toggle.isOn = false;
        Grade3Toggle.isOn = false;
        Grade4Toggle.isOn = false;
        Grade5Toggle.isOn = false;
        FemaleToggle.isOn = false;
        MaleToggle.isOn = false;
        // The gender panel is the first of three steps; NextGenderPanel and then NextGradePanel
        // lead on to the nickname panel.
        GenderPanel.SetActive(true);
    }
    public void EditPlayerProfile()
	{
		// Fills the profile panels from the stored player so that RegisterPlayer later sends an
		// update, with cameFromMathlab set to true.
		if (SetupUserRegistrationScreen()) {
			SetCameFromMathlab(true);
			editingPlayer = true;
			Player player = userRegistrationScreen.GetPlayer();
			// Gender is matched case-sensitively against "male" and "female"; any other value
			// leaves both toggles as they were.
			if (player.Gender.Equals ("male")) {
				MaleToggle.isOn = true;
				FemaleToggle.isOn = false;
			} else if (player.Gender.Equals ("female")) {
				MaleToggle.isOn = false;
				FemaleToggle.isOn = true;
			}
			GenderPanel.SetActive (true);
            NicknameField.text = player.Nickname;
            // For grades 1 to 5, exactly one grade toggle is turned on. Any other grade leaves all
            // five unchanged, so GetPlayerGradeToggle may then return a leftover choice or 0.
            switch (player.Grade)
            {
                case 1:
                    Grade1Toggle.isOn = true;
                    Grade2Toggle.isOn = false;
                    Grade3Toggle.isOn = false;
                    Grade4Toggle.isOn = false;
                    Grade5Toggle.isOn = false;
                    break;
                case 2:
                    Grade1Toggle.isOn = false;
                    Grade2Toggle.isOn = true;
                    Grade3Toggle.isOn = false;
                    Grade4Toggle.isOn = false;
                    Grade5Toggle.isOn = false;
                    break;
                case 3:
                    Grade1Toggle.isOn = false;
                    Grade2Toggle.isOn = false;
                    Grade3Toggle.isOn = true;
                    Grade4Toggle.isOn = false;
                    Grade5Toggle.isOn = false;
                    break;
                case 4:
                    Grade1Toggle.isOn = false;
                    Grade2Toggle.isOn = false;
                    Grade3Toggle.isOn = false;
                    Grade4Toggle.isOn = true;
                    Grade5Toggle.isOn = false;
                    break;
                case 5:
                    Grade1Toggle.isOn = false;
                    Grade2Toggle.isOn = false;
                    Grade3Toggle.isOn = false;
                    Grade4Toggle.isOn = false;
                    Grade5Toggle.isOn = true;
                    break;
            }
		}
	}

	public void ForgotPassword()
	{
		if (SetupUserRegistrationScreen()) {
			SetLoading(true);
			// ResetPassword is run as a coroutine on this behaviour, using the text from the
			// forgot-password field.
			StartCoroutine(userRegistrationScreen.ResetPassword (ForgotPasswordField.text));
            SyranexAudioManager.Instance.Play("buttonclick");
		}
	}

	public void SetCameFromMathlab(bool value)
	{
		cameFromMathlab = value;
	}

	public bool GetCameFromMathlab()
	{
		return cameFromMathlab;
	}

    public Syranex.LearningAPI.UI.UserRegistration GetUserRegistration()
    {
        // Creates the component on first use, so callers get it even before any button has been
        // pressed.
        SetupUserRegistrationScreen();
        return userRegistrationScreen;
    }

    public void EnableButtons()
    {
        // Example: text in both fields with no request running enables both buttons, while an
        // empty password or _loading set to true disables both.
        if (!_loading && EmailField.text.Length > 0 && PasswordField.text.Length > 0)
        {
            LoginButton.interactable = true;
            SignUpButton.interactable = true;
        }
        else
        {
            LoginButton.interactable = false;
            SignUpButton.interactable = false;
        }
    }

	public void RegisterUser()
	{
        if (SetupUserRegistrationScreen())
        {
            SetLoading(true);
            userRegistrationScreen.RegisterNewUser(EmailField.text, PasswordField.text);
            SyranexAudioManager.Instance.Play("buttonclick");
        }
	}

	public void AlreadyHaveAccount()
	{
        if (SetupUserRegistrationScreen())
        {
            SetLoading(true);
            userRegistrationScreen.Login(EmailField.text, PasswordField.text);
            SyranexAudioManager.Instance.Play("buttonclick");
        }
	}

    public void SetLoading(bool state)
    {
        // Stored before EnableButtons runs, because that method reads _loading to decide the login
        // and sign-up state.
        _loading = state;
        EnableButtons();
        if(_statistics == null)
        {
            Start();
        }
        _statistics.EnableButtons();
        // Every other input and button listed here is locked while loading and unlocked again by
        // SetLoading(false).
        ForgotPasswordButton.interactable = !state;
        SkipSignUpButton.interactable = !state;
        ResetPasswordButton.interactable = !state;
        NextNicknameButton.interactable = !state;
        BackNicknameButton.interactable = !state;
        NicknameField.interactable = !state;
        EmailField.interactable = !state;
        PasswordField.interactable = !state;
        ForgotPasswordField.interactable = !state;
    }

    public void RegisterPlayer()
    {
        if (SetupUserRegistrationScreen())
        {
            SyranexAudioManager.Instance.Play("buttonclick");
            SetLoading(true);
            if (editingPlayer) {
				// The flag is cleared before the request, so after one update the next
				// RegisterPlayer creates a new player unless EditPlayerProfile runs again.
				editingPlayer = false;
				userRegistrationScreen.UpdatePlayer(cameFromMathlab, MaleToggle.isOn, FemaleToggle.isOn, NicknameField.text, GetPlayerGradeToggle());
			} else {
				userRegistrationScreen.RegisterNewPlayer(cameFromMathlab, MaleToggle.isOn, FemaleToggle.isOn, NicknameField.text, GetPlayerGradeToggle());
			}
        }
    }

	private int GetPlayerGradeToggle()
	{
		// The lowest grade that is on wins: with grades 2 and 4 both on this returns 2, and with
		// none on it returns 0.
		if(Grade1Toggle.isOn) return 1;
		if(Grade2Toggle.isOn) return 2;
		if(Grade3Toggle.isOn) return 3;
		if(Grade4Toggle.isOn) return 4;
		if(Grade5Toggle.isOn) return 5;
		return 0;
	}
    
    /// <summary>
    /// Panel order is gender, grade, nickname; this method and NextGenderPanel go forward, and the
    /// two Previous methods go back one step.
    /// </summary>
    public void NextGradePanel()
    {
        if (SetupUserRegistrationScreen())
        {
            GradePanel.SetActive(false);
            NicknamePanel.SetActive(true);
            SyranexAudioManager.Instance.Play("buttonclick");
        }
    }

    public void NextGenderPanel()
    {
        if (SetupUserRegistrationScreen())
        {
            GenderPanel.SetActive(false);
            GradePanel.SetActive(true);
            SyranexAudioManager.Instance.Play("buttonclick");
        }
    }

    public void PreviousNicknamePanel()
    {
        if (SetupUserRegistrationScreen())
        {
            NicknamePanel.SetActive(false);
            GradePanel.SetActive(true);
            SyranexAudioManager.Instance.Play("buttonclick");
        }
    }
    public void PreviousGradePanel()
    {
        if (SetupUserRegistrationScreen())
        {
            GenderPanel.SetActive(true);
            GradePanel.SetActive(false);
            SyranexAudioManager.Instance.Play("buttonclick");
        }
    }
    public void ChangeNicknameField()
    {
        // A null or empty nickname keeps Next disabled; only the presence of text is checked.
        NextNicknameButton.interactable = !string.IsNullOrEmpty(NicknameField.text);
    }
    
    public void ToggleGender()
    {
        // Next on the gender panel is enabled once either toggle is on.
        NextGenderButton.interactable = MaleToggle.isOn || FemaleToggle.isOn;
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void ToggleGrade()
    {
        NextGradeButton.interactable = Grade1Toggle.isOn || Grade2Toggle.isOn || Grade3Toggle.isOn || Grade4Toggle.isOn || Grade5Toggle.isOn;
        SyranexAudioManager.Instance.Play("buttonclick");
    }

	private bool SetupUserRegistrationScreen()
	{
		// Unity's object test is false both for null and for a destroyed component, so either case
		// adds a fresh one.
		if (!userRegistrationScreen) {
			userRegistrationScreen = gameObject.AddComponent<Syranex.LearningAPI.UI.UserRegistration> ();
			// Setup receives the persistent data path plus the account name and password from the
			// SyranexQuestions settings asset, so SyranexQuestions.INSTANCE must exist before the
			// first call.
			userRegistrationScreen.Setup (Application.persistentDataPath, SyranexQuestions.INSTANCE.GetSyranexSettings().SyranexAccountName, SyranexQuestions.INSTANCE.GetSyranexSettings().SyranexAccountPassword);

			if (userRegistrationScreen) {
				userRegistrationScreen.GameFirstSceneId = 1;
				Debug.Log ("user registration called.");
				return true;
			}
				
			Debug.LogWarning ("No UserRegistration component found in scene!");
			return false;
		}
		return true;
	}

	public static string CapitalizeFirstLetter(string str)
	{
		// Upper-cases only the first character using the current culture: "tom" gives "Tom", and
		// null or empty input is returned as it is.
		return string.IsNullOrEmpty(str) ? str : str[0].ToString().ToUpper() + str.Substring(1);
	}

}
