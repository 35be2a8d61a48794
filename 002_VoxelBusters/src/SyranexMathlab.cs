/*
 * Runs the grade and topic picker. After a load screen has waited for a saved progress value to
 * reach 2, it fills a scroll panel with one button per main topic of the chosen grade, and with a
 * topic's subtopics once that topic is tapped. Buttons are drawn first without stats so they
 * appear at once. FetchStats then queries stats on a worker thread, and the newest query writes
 * percentages, counts, stars and fade state onto the buttons, matched by name. The grade, topic
 * and subtopic fields decide which list shows and which fetch results are still wanted, and
 * tapping a subtopic saves it and starts a new game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Syranex.LearningAPI.BusinessLogicLayer;
using Syranex.Core.Entities.Statistic;
using System.Threading;
using Syranex.Core.Entities.Questions;
using System;
using Syranex.LearningAPI.UI;

public class SyranexMathlab : MonoBehaviour {

	public GameObject TopicPrefab;
	public GameObject MathlabPanel;
	public GameObject MenuPanel;
	public GameObject HelpPanel;
	public GameObject PrivacyPanel;
	public GameObject SupportPanel;
	public GameObject ContentPanel;
	public Button TopicBackButton;

	public Text ChooseGradeText;
	public Text ChooseGradeStatsText;
	public Text DownloadingStatsText;
	public Text TopicNameText;
	public Toggle Grade1Toggle;
	public Toggle Grade2Toggle;
	public Toggle Grade3Toggle;
	public Toggle Grade4Toggle;
	public Toggle Grade5Toggle;

	public Sprite SelectedTopicSprite;

	/// <summary>
	/// Set by the first instance to wake; any later instance leaves it pointing at the first.
	/// </summary>
	public static SyranexMathlab Instance;

	/// <summary>
	/// Main topics with stats for the current grade, kept by FetchStats so ShowTopics can paint
	/// stats at once; null means none have been fetched for this grade yet.
	/// </summary>
	List<SubtopicStatistic> _mainTopics;
	/// <summary>
	/// Subtopics with stats of the open topic; replaced only by the newest fetch for that same
	/// topic.
	/// </summary>
	List<SubtopicStatistic> _subTopics;
	SyranexRegistration _registration;
	StatisticManager _statManager;
	/// <summary>
	/// Empty while the main-topic list shows; holds the open topic's name while its subtopic list
	/// shows.
	/// </summary>
	string _topicName = string.Empty;
	/// <summary>
	/// Set once a subtopic is picked, after which FetchStats queries neither list until ShowTopics
	/// or ShowMathlabPanel empties it again.
	/// </summary>
	string _subtopicName = string.Empty;
	/// <summary>
	/// -1 means no grade chosen yet, so SetupGrade reads the player's grade once; after that the
	/// field keeps whatever was last chosen.
	/// </summary>
	int _grade = -1;
	/// <summary>
	/// The first SetGradeN call that finds its toggle on only clears this flag. Turning a toggle on
	/// from SetupGrade therefore does not trigger a second topic reload; every later call switches
	/// grade.
	/// </summary>
	bool _dontSetGrade = true;
	/// <summary>
	/// Count of fetches started; FetchStats compares its own number with it to tell whether it is
	/// still the newest.
	/// </summary>
	int _latestFetchId;

	void Awake () {
		if (Instance == null) {
			Instance = this;
		}
	}

	void Start () {
		SetUserRegistration();
	}

	/// <summary>
	/// Needs a SyranexRegistration component on the same object. ShowMathlabPanel also calls this
	/// when it runs before Start has.
	/// </summary>
	void SetUserRegistration() {
		_registration = GetComponent<SyranexRegistration>();
		// The registration's ShowMathlabScreen event is what opens this screen, through the
		// load-screen wait below.
		_registration.GetUserRegistration().ShowMathlabScreen += ShowLoadScreenForMathlab;
		_statManager = new StatisticManager ();
	}

	public void OpenStatistics() {
		SyranexAudioManager.Instance.Play("buttonclick");
		MathlabPanel.SetActive(false);
		// Passes the current grade, which may still be -1 if this screen was never shown, and the
		// sign-up state to the statistics panel.
		GetComponent<SyranexStatistics>().ShowStatisticsPanel(_grade, _registration.GetUserRegistration().HasSignedUp());
	}

	public void MenuOpen() {
		SyranexAudioManager.Instance.Play("buttonclick");
		MathlabPanel.SetActive(false);
		if(MenuPanel != null) {
			MenuPanel.SetActive(true);
		}
	} 

	public void MenuClose() {
		SyranexAudioManager.Instance.Play("buttonclick");
		ShowMathlabPanel();
		if(MenuPanel != null) {
			MenuPanel.SetActive(false);
		}
	} 

	public void HelpOpen() {
		SyranexAudioManager.Instance.Play("buttonclick");
		HelpPanel.SetActive(true);
	}

	/// <summary>
	/// Hides the panels through the registration component's own references rather than this
	/// class's fields.
	/// </summary>
	public void ChangePlayer() {
		SyranexAudioManager.Instance.Play("buttonclick");
		GetComponent<SyranexPickPlayer>().ShowPickPlayerPanel(true);
		_registration.MathlabPanel.SetActive(false);
		if(_registration.MenuPanel != null) {
			_registration.MenuPanel.SetActive(false);
		}
	}

	public void HelpClose() {
		SyranexAudioManager.Instance.Play("buttonclick");
		HelpPanel.SetActive(false);
	}

	public void PrivacyOpen() {
		SyranexAudioManager.Instance.Play("buttonclick");
		PrivacyPanel.SetActive(true);
	} 

	public void PrivacyClose() {
		SyranexAudioManager.Instance.Play("buttonclick");
		PrivacyPanel.SetActive(false);
	}

	public void SupportOpen() {
		SyranexAudioManager.Instance.Play("buttonclick");
		SupportPanel.SetActive(true);
	} 

	public void SupportClose() {
		SyranexAudioManager.Instance.Play("buttonclick");
		SupportPanel.SetActive(false);
	} 

	/// <summary>
	/// Handler for the registration event: it closes the sign-up panels and then waits for saving
	/// to finish before showing topics.
	/// </summary>
	public void ShowLoadScreenForMathlab() {

		_registration.NicknamePanel.SetActive(false);
		_registration.RegisterUserPanel.SetActive(false);
		StartCoroutine(SaveQuestionsThenShowMathlab());
	}

	/// <summary>
	/// The load bar shows progress as PlayerPrefs "syranex_baseSaved" goes from 0 to 2, checked
	/// every 0.1 s. At 1.5 the bar shows 75% and the text flashes, since flashing starts at 1. The
	/// loop only ends once the value reaches 2, so the mathlab panel never opens before that.
	/// </summary>
	IEnumerator SaveQuestionsThenShowMathlab() {
		SyranexLoadScreen.INSTANCE.ToggleLoadScreen(true);

		// Read once before the loop, so a value already at 2 skips the wait and opens the panel at
		// once.
		float saveStatus = PlayerPrefs.GetFloat("syranex_baseSaved");
		while(saveStatus < 2f){
			SyranexLoadScreen.INSTANCE.SetLoadPercentage(saveStatus / 2f);
			if(saveStatus >= 1f){
				SyranexLoadScreen.INSTANCE.FlashLoadText();
			}
			yield return new WaitForSeconds(.1f);
			saveStatus = PlayerPrefs.GetFloat("syranex_baseSaved");
		}
		SyranexLoadScreen.INSTANCE.ShowLoadText();
		SyranexLoadScreen.INSTANCE.ToggleLoadScreen(false);
		ShowMathlabPanel();
	}

	/// <summary>
	/// Resets to the main-topic list. Cached stats and the topic and subtopic names are cleared so
	/// nothing from a previous player or visit is painted or fetched.
	/// </summary>
	public void ShowMathlabPanel() {
        // Home and SelectSubtopic set this back to false when the screen is left.
        SyranexAudioManager.IN_UI = true;
		_mainTopics = null;
		_subTopics = null;
		MathlabPanel.SetActive(true);
		TopicBackButton.gameObject.SetActive(false);
		_topicName = string.Empty;
		_subtopicName = string.Empty;

		// Covers a call that arrives before Start has fetched the registration component.
		if(_registration == null) {
			SetUserRegistration();
		}

		string playerName = _registration.GetUserRegistration().GetPlayerName();
		// Builds a possessive title: a name ending in lowercase "s" gets only an apostrophe, and
		// any other name, including one ending in capital "S", gets "'s".
		if(playerName.EndsWith("s")) {
			string gradeTitle = SyranexRegistration.CapitalizeFirstLetter(playerName) + "' Grade";
			ChooseGradeText.text = gradeTitle;
			ChooseGradeStatsText.text = gradeTitle;
			DownloadingStatsText.text = "Updating " + SyranexRegistration.CapitalizeFirstLetter(playerName) + "' reports..";
		}
		else {
			string gradeTitle = SyranexRegistration.CapitalizeFirstLetter(playerName) + "'s Grade";
			ChooseGradeText.text = gradeTitle;
			ChooseGradeStatsText.text = gradeTitle;
			DownloadingStatsText.text = "Updating " + SyranexRegistration.CapitalizeFirstLetter(playerName) + "'s reports..";
		}

		// The downloading notice stays in the header until a topic is opened, when SelectTopic
		// swaps it for the topic name.
		DownloadingStatsText.gameObject.SetActive(true);
		// May turn a grade toggle on, whose callback is absorbed by _dontSetGrade on first use.
		SetupGrade();

		// Destroy only takes effect at the end of the frame, so the child count does not shrink
		// while this loop runs and every child is reached.
		for(int i = 0; i < ContentPanel.transform.childCount; i++) {
			Destroy(ContentPanel.transform.GetChild(i).gameObject);
		}

		StartCoroutine(StartShowTopics());
	}

	/// <summary>
	/// Lists the topics, fetches the stats already held, waits for the stat manager's download for
	/// the current player, then fetches again so the downloaded figures replace the first ones.
	/// </summary>
	IEnumerator StartShowTopics() {

		// By the end of the frame the buttons destroyed above are gone, so the new list is not
		// mixed with old ones.
		yield return new WaitForEndOfFrame();
		// Cleared again: two shows in one frame (a saved player's start and the integration's) each get here.
		ShowTopics(true);
		// The first fetch paints whatever stats exist before the download, so the list is not
		// blank meanwhile.
		StartCoroutine(FetchStats());
		yield return StartCoroutine(_statManager.DownloadSubtopicStatistic(this, _registration.GetUserRegistration().GetPlayer() , DownloadingStatsText));
		// Starting a new fetch bumps the id, so if the first fetch is still running its result is
		// dropped.
		StartCoroutine(FetchStats());
	}

	/// <summary>
	/// Runs the topic query on a worker thread and applies the result on the main thread. Each call
	/// bumps _latestFetchId, so only the newest fetch writes to the panel; an older one that
	/// finishes later is dropped.
	/// </summary>
	IEnumerator FetchStats() {

		// The counter is bumped before its value is taken, so this fetch counts as the newest
		// until another one starts.
		_latestFetchId++;
		int fetchId = _latestFetchId;
		// Written by the worker and read on the main thread only after the worker has ended.
		bool fetchOk = true;

		// The worker queries the topic, subtopic and grade shown when the coroutine started, into
		// lists of its own; only the newest fetch hands them to the panel.
		string topicName = _topicName, subtopicName = _subtopicName;
		int grade = _grade;
		List<SubtopicStatistic> mainTopics = null, subTopics = null;
		Thread thread = new Thread(() => {
			// A background thread does not keep the process alive if the app quits mid-query.
			Thread.CurrentThread.IsBackground = true;
			try {

				// With a subtopic already chosen, neither list is queried and both results stay
				// null.
				if(string.IsNullOrEmpty(topicName)) {
					mainTopics = GetTopics(grade, true);
				}
				else if (string.IsNullOrEmpty(subtopicName)) {
					subTopics = GetSubTopics(grade, topicName, true);
				}
			}
			catch (Exception e) {
				// A failed query is only logged; with fetchOk false, neither branch below uses its
				// result.
				fetchOk = false;
				Debug.LogError("Error in FillStatsForCurrentTopics: " + e.Message + " with stack trace: " + e.StackTrace);
			}
		});
		thread.Start();

		if(thread != null) {
			// Polling every 0.1 s keeps the main thread responsive, and Unity objects are touched
			// only after the worker has finished.
			while(thread.IsAlive) {
				yield return new WaitForSeconds(0.1f);
			}

			// The grade's main topics are kept for ShowTopics; an older fetch keeps its own only while none are kept.
			if(fetchOk && grade == _grade && mainTopics != null && (fetchId == _latestFetchId || _mainTopics == null)) {
				_mainTopics = mainTopics;
			}

			//when no more current threads, set the stats.
			if(fetchId == _latestFetchId && fetchOk && topicName == _topicName && grade == _grade) {
				// For example, fetches 3 and 4 start for grade 2 and fetch 3 ends last: it may
				// still fill _mainTopics if that was null, but it paints nothing because 3 is not
				// the latest id.
				if(string.IsNullOrEmpty(_topicName)) {
					if(_mainTopics != null) {
						UpdateStats(_mainTopics);
					}
				}
				else if (string.IsNullOrEmpty(_subtopicName)) {
					// The open topic's subtopic stats are kept only here, by the newest matching
					// fetch.
					_subTopics = subTopics;
					if(_subTopics != null) {
						UpdateStats(_subTopics);
					}
				}
			}
		}
	}

	/// <summary>
	/// Matches each button in the content panel to the stat of the same Name and sets its children
	/// by their object names. Example: 12 answers at 70% show "70.00%" and "12", enable all three
	/// stars, colour star 2 yellow and leave star 3 its own colour. Nothing here disables a star or
	/// resets a colour, so this relies on freshly made buttons.
	/// </summary>
	void UpdateStats(List<SubtopicStatistic> topics) {
		if(topics != null) {
			for(int i = 0; i < ContentPanel.transform.childCount; i++) {
				// Every child of the content panel is expected to carry a SyranexTopic component.
				SyranexTopic syranexTopic = ContentPanel.transform.GetChild(i).GetComponent<SyranexTopic>();

				foreach(SubtopicStatistic topic in topics) {
					
					if(syranexTopic.Name.Equals(topic.Name)) {
						
						for(int j = 0; j < syranexTopic.transform.childCount; j++) {
							Transform child = syranexTopic.transform.GetChild(j);

							if(child.name.Equals("Percentage")) {
								// Two decimals in the current culture's format, so 66.666 shows as
								// "66.67%".
								child.GetComponent<Text>().text = string.Format("{0:N2}%", topic.CorrectAnswersPercent);
							}
							else if(child.name.Equals("Answered")) {
								child.GetComponent<Text>().text = topic.AnswersCount.ToString();
							}
							else if(child.name.Equals("Star 1")) {
								// Star 1 needs only ten answers, whatever the score.
								if(topic.AnswersCount >= 10) {
									child.GetComponent<Image>().enabled = true;
								}
							}
							else if(child.name.Equals("Star 2")) {
								if(topic.AnswersCount >= 10) {
									child.GetComponent<Image>().enabled = true;
									if(topic.CorrectAnswersPercent >= 60) {
										child.GetComponent<Image>().color = Color.yellow;
									}
								}
							}
							else if(child.name.Equals("Star 3")) {
								if(topic.AnswersCount >= 10) {
									child.GetComponent<Image>().enabled = true;
									if(topic.CorrectAnswersPercent >= 80) {
										child.GetComponent<Image>().color = Color.yellow;
									}
								}
							}
							else if(child.name.Equals("TopicFade")){
								// A topic with any answer loses the fade that
								// InstantiateTopicButton may have put on it.
								if(topic.AnswersCount > 0) {
									child.GetComponent<Image>().enabled = false;
								}
							}
						}
						Debug.Log("Updated stats in Mathlab for " + topic.Name);
					}
				}
			}
		}

	}

	/// <summary>
	/// Drops the old grade's cached stats before listing the new grade's topics and fetching their
	/// stats.
	/// </summary>
	void NewGradeShowTopics() {
		_mainTopics = null;
		_subTopics = null;
		ShowTopics(true);
		StartCoroutine(FetchStats());
	}

	/// <summary>
	/// Lists the grade's main topics without stats, so the buttons show at once. Only the first
	/// topic is left unfaded.
	/// </summary>
	void ShowTopics(bool clearPanel) {
		// On the main list the header shows the downloading notice instead of a topic name.
		DownloadingStatsText.enabled = true;
		TopicNameText.enabled = false;

		if(clearPanel) {
			TopicBackButton.gameObject.SetActive(false);
			_topicName = string.Empty;
			_subtopicName = string.Empty;

			for(int i = 0; i < ContentPanel.transform.childCount; i++) {
				Destroy(ContentPanel.transform.GetChild(i).gameObject);
			}
		}

		// Queried without stats so the list can be built at once; stats arrive through FetchStats.
		List<SubtopicStatistic> topics = GetTopics(_grade, false);
		Subtopic subTopic = _registration.GetUserRegistration().GetPlayerSubtopic();
		string selectedPlayerTopic = string.Empty;
		// The player's saved subtopic highlights its main topic only when it was saved for the
		// grade shown.
		if(subTopic != null && subTopic.grade == _grade) {
			selectedPlayerTopic = _registration.GetUserRegistration().GetPlayerSubtopic().subtopic.name;
		}
		bool first = true;

		foreach(SubtopicStatistic topic in topics) {
			InstantiateTopicButton(topic.Name, null, topic.Id, topic.CorrectAnswersPercent, topic.AnswersCount, selectedPlayerTopic, string.Empty, !first);
			first = false;
		}
		_subTopics = null;
		// Paints cached main-topic stats at once; it does nothing when none are cached yet.
		UpdateStats(_mainTopics);
	}

	List<SubtopicStatistic> GetTopics(int grade, bool includeStats) {

		return _statManager.GetMainSubTopicNames(grade, _registration.GetUserRegistration().GetPlayer(), includeStats);
	}

	List<SubtopicStatistic> GetSubTopics(int grade, string topicname, bool includeStats) {
		return _statManager.GetSubTopicNames(grade, topicname, _registration.GetUserRegistration().GetPlayer(), includeStats);
	}

	/// <summary>
	/// What a tap does is fixed when the button is made: with no topic open it opens this topic,
	/// and with a topic open it picks this subtopic. A null subname marks a main-topic button.
	/// </summary>
	void InstantiateTopicButton(string name, string subname, string id, double answerPercent, int answerCount, string selectedTopicName, string selectedSubtopicName, bool shouldFade) {
		GameObject topicButton = Instantiate(TopicPrefab);

		topicButton.transform.SetParent(ContentPanel.transform);
		// SetParent keeps the world transform by default, which can leave a scale other than 1
		// under a scaled canvas, so the scale is reset.
		topicButton.transform.localScale = new Vector3(1, 1, 1);
		
		if(string.IsNullOrEmpty(_topicName)) {
			topicButton.GetComponent<SyranexTopic>().Name = name;

			// Passing !shouldFade as firstTopic means the unfaded first topic lists its subtopics
			// with the first one unfaded, while a faded topic fades all of its subtopics.
			topicButton.GetComponent<Button>().onClick.AddListener(() => SelectTopic(name, id, !shouldFade));
		}
		else if(string.IsNullOrEmpty(_subtopicName)) {
			SyranexTopic syranexTopic = topicButton.GetComponent<SyranexTopic>();
			syranexTopic.Name = subname;
			// The preload flag is read from _topicName at tap time. The tap passes the main topic
			// name together with this button's id.
			topicButton.GetComponent<Button>().onClick.AddListener(() => SelectSubtopic(name, id, _topicName.Equals("Game Based Questions"), syranexTopic));
		}
		
		// Subtopic buttons are compared with the saved subtopic name, and main-topic buttons with
		// the saved topic name.
		if(subname != null) {
			if(subname.Equals(selectedSubtopicName)) {
				topicButton.GetComponent<Image>().sprite = SelectedTopicSprite;
			}
		}
		else {
			if(name.Equals(selectedTopicName)) {
				topicButton.GetComponent<Image>().sprite = SelectedTopicSprite;
			}
		}

		for(int i = 0; i < topicButton.transform.childCount; i++) {
			Transform child = topicButton.transform.GetChild(i);
			
			if(child.name.Equals("TopicName")) {
				child.GetComponent<Text>().text = (subname != null) ? subname : name;
			}
			else if(child.name.Equals("TopicImage")) {
				// Inside "Game Based Questions" each subtopic gets its own image; other subtopics
				// share their main topic's image.
				if(subname != null && name.Equals("Game Based Questions")) {
					child.GetComponent<Image>().sprite = GetSpriteFromTopicName(subname);
				}
				else {
					child.GetComponent<Image>().sprite = GetSpriteFromTopicName(name);
				}
			}
			
			// This is the only place fade is switched on; UpdateStats switches it off once answers
			// exist.
			if(shouldFade && child.name.Equals("TopicFade")) {
				child.GetComponent<Image>().enabled = true;
			}
		}
	}

	public void SelectTopic(string name, string id, bool firstTopic) {
		SyranexAudioManager.Instance.Play("buttonclick");
		DownloadingStatsText.enabled = false;
		TopicNameText.enabled = true;

		TopicNameText.text = name;
		// Must be set before the buttons are made, so InstantiateTopicButton wires them to
		// SelectSubtopic.
		_topicName = name;
		
		TopicBackButton.gameObject.SetActive(true);

		for(int i = 0; i < ContentPanel.transform.childCount; i++) {
			Destroy(ContentPanel.transform.GetChild(i).gameObject);
		}
		
		List<SubtopicStatistic> subTopics = GetSubTopics(_grade, name, false);

		Subtopic subTopic = _registration.GetUserRegistration().GetPlayerSubtopic();
		string selectedPlayerSubTopic = string.Empty;
		if(subTopic != null && subTopic.grade == _grade) {
			// Subtopic buttons are highlighted by the saved subtopic's descriptive topic name, but
			// only for the grade shown.
			selectedPlayerSubTopic = _registration.GetUserRegistration().GetPlayerSubtopic().descriptiveTopic.name;
		}

		foreach(SubtopicStatistic subtopic in subTopics) {
			InstantiateTopicButton(name, subtopic.Name, subtopic.Id, subtopic.CorrectAnswersPercent, subtopic.AnswersCount, string.Empty, selectedPlayerSubTopic, !firstTopic);
			firstTopic = false;
		}
		
		// This fetch sees the new _topicName and so queries this topic's subtopic stats.
		StartCoroutine(FetchStats());
	}

	public void SelectSubtopic(string name, string id, bool shouldPreload, SyranexTopic syranexTopic) {

        SyranexAudioManager.IN_UI = false;
		SyranexAudioManager.Instance.Play("buttonclick");
		// From here on FetchStats queries nothing until the topic list is shown again.
		_subtopicName = name;
		
		// Saves the choice for the player as a coroutine, passing the load screen's error text to
		// it.
		StartCoroutine(_registration.GetUserRegistration().SetPlayerSubtopic(id, SyranexLoadScreen.INSTANCE.ErrorText));
		
		MathlabPanel.SetActive(false);

		// The game UI is hidden only when the reward system's start panel is not open.
		if(!GetComponent<SyranexRewardSystem>().StartPanel.activeSelf) {
			SyranexUI.Instance.Toggle(false);
		}

		GameController.instance.NewGame();

		Debug.Log("should Preload: " + shouldPreload);
		if(shouldPreload) {
			SyranexQuestions.INSTANCE.ResetNextQuestion();
			StartCoroutine(SyranexQuestions.INSTANCE.LoadNextQuestion());

			SyranexQuestions.SHOULDPRELOAD = true;
		}
		else {
			SyranexQuestions.INSTANCE.ResetNextQuestion();
			StartCoroutine(SyranexQuestions.INSTANCE.LoadNextQuestion());
			SyranexQuestions.SHOULDPRELOAD = true;
		}
	}

	/// <summary>
	/// Returns to the main list without starting a fetch, so only cached main-topic stats are
	/// painted.
	/// </summary>
	public void TopicBack() {
		SyranexAudioManager.Instance.Play("buttonclick");
		ShowTopics(true);
	}

	public void Home() {
		SyranexAudioManager.IN_UI = false;
		SyranexAudioManager.Instance.Play("buttonclick");
		MathlabPanel.SetActive(false);

		// The previous screen is restored only when the reward start panel is closed; the next
		// question is loaded either way.
		if(!GetComponent<SyranexRewardSystem>().StartPanel.activeSelf) {
			SyranexUI.Instance.Toggle(false);
			UIController.instance.ShowPreviousScreen();
		}
		StartCoroutine(SyranexQuestions.INSTANCE.LoadNextQuestion());
	}

	/// <summary>
	/// A grade outside 1 to 5 leaves every toggle as it was.
	/// </summary>
	void SetupGrade() {
		if(_grade == -1) {
			_grade = _registration.GetUserRegistration().GetPlayerGrade();
		}
		switch(_grade) {
			case 1:
				// Setting isOn raises the toggle's value-changed event, which reaches SetGradeN
				// and is absorbed there on first use by _dontSetGrade.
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

	/// <summary>
	/// Only stores the grade, with no redraw. Because it is no longer -1, SetupGrade will show this
	/// grade next time instead of the player's own.
	/// </summary>
	public void SetPlayerGrade(int newGrade) {
		
		_grade = newGrade;
	}

	/// <summary>
	/// The toggle turning off is ignored; only the one turning on acts. Example: after the first
	/// absorbed call, tapping grade 3 plays a click, sets _grade to 3, clears cached stats and
	/// rebuilds the list.
	/// </summary>
	public void SetGrade1() {
		if(Grade1Toggle.isOn) {

			if(!_dontSetGrade) {
				SyranexAudioManager.Instance.Play("buttonclick");
				_grade = 1;
				NewGradeShowTopics();
			}
			_dontSetGrade = false;

			Debug.Log("grade clicked: 1");
		}
	}
	
	/// <summary>
	/// Same pattern as SetGrade1, for grade 2.
	/// </summary>
	public void SetGrade2() {
		if(Grade2Toggle.isOn) {

			if(!_dontSetGrade) {
				SyranexAudioManager.Instance.Play("buttonclick");
				_grade = 2;
				NewGradeShowTopics();
			}
			_dontSetGrade = false;
			
			Debug.Log("grade clicked: 2");
		}
	}
	
	/// <summary>
	/// Same pattern as SetGrade1, for grade 3.
	/// </summary>
	public void SetGrade3() {
		if(Grade3Toggle.isOn) {

			if(!_dontSetGrade) {
				SyranexAudioManager.Instance.Play("buttonclick");
				_grade = 3;
				NewGradeShowTopics();
			}
			_dontSetGrade = false;

			Debug.Log("grade clicked: 3");
		}
	}
	
	/// <summary>
	/// Same pattern as SetGrade1, for grade 4.
	/// </summary>
	public void SetGrade4() {
		if(Grade4Toggle.isOn) {

			if(!_dontSetGrade) {
				SyranexAudioManager.Instance.Play("buttonclick");
				_grade = 4;
				NewGradeShowTopics();
			}
			_dontSetGrade = false;

			Debug.Log("grade clicked: 4");
		}
	}
	
	/// <summary>
	/// Same pattern as SetGrade1, for grade 5.
	/// </summary>
	public void SetGrade5() {
		if(Grade5Toggle.isOn) {
			if(!_dontSetGrade) {
				SyranexAudioManager.Instance.Play("buttonclick");
				_grade = 5;
				NewGradeShowTopics();
			}
			_dontSetGrade = false;
		}

		Debug.Log("grade clicked: 5");
	}

	/// <summary>
	/// Spaces are removed and letters lowered before the match, so "Add: Numbers up to 20" becomes
	/// "add:numbersupto20". Any name not listed uses the "numbersense" sprite. The result names a
	/// sprite under Resources "Syranex/MathlabTopics"; if no sprite has that name, the image gets
	/// null.
	/// </summary>
	Sprite GetSpriteFromTopicName(string topicName) {
		// For example, "Mixed Operation - Add & Subtract" becomes "mixedoperation-add&subtract",
		// which maps to "multipleoperation".
		topicName = topicName.ToLower().Replace(" ", string.Empty);

		switch (topicName) {
		case "simpleaddition":
			topicName = "addition";
			break;
		case "simplesubtraction":
			topicName = "subtraction";
			break;
		case "add:numbersupto20":
			topicName = "addition";
			break;
		case "add:numbersupto50":
			topicName = "addition";
			break;
		case "add:numbersupto100":
			topicName = "addition";
			break;
		case "add:numbersupto1000":
			topicName = "addition";
			break;
		// Names that map to themselves are listed so they keep their own sprite instead of falling
		// to the default.
		case "additionskillbuilder":
			topicName = "additionskillbuilder";
			break;
		case "subtract:numbersupto20":
			topicName = "subtraction";
			break;
		case "subtract:numbersupto50":
			topicName = "subtraction";
			break;
		case "subtract:numbersupto100":
			topicName = "subtraction";
			break;
		case "subtract:numbersupto1000":
			topicName = "subtraction";
			break;
		case "subtractionskillbuilder":
			topicName = "subtractionskillbuilder";
			break;
		case "divisionskills":
			topicName = "divisionskillbuilder";
			break;
		case "advancedaddition":
			topicName = "advancedaddition";
			break;
		case "advancedaddition-i":
			topicName = "advancedaddition";
			break;
		case "advancedaddition-ii":
			topicName = "advancedaddition";
			break;
		case "advancedsubtraction":
			topicName = "advancedsubtraction";
			break;
		case "advancedsubtraction-i":
			topicName = "advancedsubtraction";
			break;
		case "advancedsubtraction-ii":
			topicName = "advancedsubtraction";
			break;
		case "multiplicationskills":
			topicName = "multiplicationskillbuilder";
			break;
		case "multiplicationfacts":
			topicName = "multiplicationfacts";
			break;
		case "divisionfacts":
			topicName = "divisionfacts";
			break;
		case "divisionskillbuilder":
			topicName = "divisionskillbuilder";
			break;
		case "fractions":
			topicName = "fraction";
			break;
		case "factors":
			topicName = "factors";
			break;
		case "decimals":
			topicName = "decimal";
			break;
		case "advancedmultiplication-i":
			topicName = "multiplication";
			break;
		case "advancedmultiplication-ii":
			topicName = "multiplication";
			break;
		case "advancedfractions":
			topicName = "fraction";
			break;
		case "compositenumbers":
			topicName = "composite";
			break;
		case "primenumbers":
			topicName = "prime";
			break;
		case "mixedoperations":
			topicName = "multipleoperation";
			break;
		case "mixedoperation-alloperations":
			topicName = "multipleoperation";
			break;
		case "mixedoperation-add&subtract":
			topicName = "multipleoperation";
			break;
		case "advancedmultiplication":
			topicName = "advancemultiplication";
			break;
		case "advanceddivision":
			topicName = "divisionadvance";
			break;
		case "comparison":
			topicName = "comparison";
			break;
		case "gamebasedquestions":
			topicName = "gamebased";
			break;
		case "placevalue":
			topicName = "order";
			break;
		case "algebra":
			topicName = "algebra";
			break;
		case "add2numbersupto10":
			topicName = "addition";
			break;
		case "add2numbersupto20":
			topicName = "addition";
			break;
		case "add2numbersupto100":
			topicName = "addition";
			break;
		case "add2numbersupto500":
			topicName = "addition";
			break;
		case "add2numbersupto1000":
			topicName = "addition";
			break;
		case "add2numbersupto5000":
			topicName = "addition";
			break;
		case "add2numbersupto10000":
			topicName = "addition";
			break;
		case "subtract2numbersupto10":
			topicName = "subtraction";
			break;
		case "subtract2numbersupto20":
			topicName = "subtraction";
			break;
		case "subtract2numbersupto100":
			topicName = "subtraction";
			break;
		case "subtract2numbersupto500":
			topicName = "subtraction";
			break;
		case "subtract2numbersupto1000":
			topicName = "subtraction";
			break;
		case "subtract2numbersupto5000":
			topicName = "subtraction";
			break;
		case "subtract2numbersupto10000":
			topicName = "subtraction";
			break;
		case "compare2numbersupto50":
			topicName = "comparison";
			break;
		case "compare2numbersupto100":
			topicName = "comparison";
			break;
		case "compare2numbersupto500":
			topicName = "comparison";
			break;
		case "compare2numbersupto1000":
			topicName = "comparison";
			break;
		default:
			topicName = "numbersense";
			break;
		}
		
		return Resources.Load("Syranex/MathlabTopics/" + topicName, typeof(Sprite)) as Sprite;
	}

	/// <summary>
	/// Returns -1 until a grade has been read or set.
	/// </summary>
	public int GetGrade() {
		return _grade;
	}
}
