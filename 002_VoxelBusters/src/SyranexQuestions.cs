/*
 * Runs the on-screen question panel. It gets a Question either from a synchronous QuestionPopup
 * call or from a preload done on a worker thread, then fills the main text, an optional chain of
 * subquestions, and the two-option, three-option or VH answer buttons. Answer buttons route
 * through AnswerQuestion into NextSubquestion. That call records timing, marks the right option
 * and animates a coin, then either advances with DelayQuestion or reports the whole result to
 * QuestionPopup.AnswerQuestion. PrepareTemplate has to run before any text is parsed or the visual
 * is built, because it fills the entity lists that SyranexParser and SyranexVisualHintCreator
 * read. The popup's HideQuestionPopup event ends the cycle through Reset, which hides the panel
 * and, for reward questions, moves the reward system on.
 */
using UnityEngine;
using UnityEngine.UI;
using Syranex.Core;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Questions;
using System.Collections;
using System.Threading;
using System.Collections.Generic;
using Syranex.LearningAPI.UI;
using Syranex.LearningAPI.Network;
using System;

public class SyranexQuestions : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake; any later instance destroys its own component. LoadNextQuestion and
    /// GetSyranexSettings reach state through this reference rather than through this.
    /// </summary>
    public static SyranexQuestions INSTANCE { get; private set; }
    /// <summary>
    /// When true, ShowQuestion takes questions from the background preload in _nextQuestion and
    /// starts the next preload once a question is shown. When false, it asks QuestionPopup
    /// synchronously every time.
    /// </summary>
    public static bool SHOULDPRELOAD = false;

    public GameObject QuestionPanel;
    /// <summary>
    /// QuestionText1 shows the parsed main question for the whole cycle. QuestionText2 shows the
    /// current subquestion's text.
    /// </summary>
    public Text QuestionText1;
    public Text QuestionText2;

    /// <summary>
    /// Shows "Question N" during subquestions. Its parent and grandparent objects are toggled to
    /// show or hide the subquestion box.
    /// </summary>
    public Text SubQuestionNumberText;

    /// <summary>
    /// SetupQuestion activates one of these three panels. The VH panel is used for the main
    /// question after all subquestions; otherwise the two- or three-option panel is chosen by
    /// option count.
    /// </summary>
    public GameObject AnswersVHPanel;
    public GameObject Answers3Panel;
    public GameObject Answers2Panel;

    /// <summary>
    /// Button labels. The parent of each Text carries the Button that ToggleAnswerButtons switches,
    /// and the parent of each RectTransform is resized in wide layouts.
    /// </summary>
    public Text AnswerButtonText2_1;
    public Text AnswerButtonText2_2;

    public Text AnswerButtonText3_1;
    public Text AnswerButtonText3_2;
    public Text AnswerButtonText3_3;

    /// <summary>
    /// Shown instead of text on the three-option buttons when a subquestion has sublevel 1, with
    /// sprites chosen by GetSymbolSpriteFromInt.
    /// </summary>
    public Image AnswerButtonImg3_1;
    public Image AnswerButtonImg3_2;
    public Image AnswerButtonImg3_3;

    public Text AnswerButtonTextVH_1;
    public Text AnswerButtonTextVH_2;
    public Text AnswerButtonTextVH_3;

    /// <summary>
    /// Correct-answer markers. Each marker's parent also holds a child named "Coin", which
    /// ShowCorrectAnswer returns as the start point of the coin animation.
    /// </summary>
    public GameObject CorrectImage2_1;
    public GameObject CorrectImage2_2;

    public GameObject CorrectImage3_1;
    public GameObject CorrectImage3_2;
    public GameObject CorrectImage3_3;

    public GameObject CorrectImageVH_1;
    public GameObject CorrectImageVH_2;
    public GameObject CorrectImageVH_3;

    /// <summary>
    /// A coin that AnimateCoin moves from the chosen button's coin toward the top bar, hidden again
    /// when the move ends.
    /// </summary>
    public GameObject AnimatingCoin;
    public Animator SubquestionAnimator;
    public Text TopBarText;

    /// <summary>
    /// Reward progress text, active only while a reward question is shown.
    /// </summary>
    public Text RewardCounter;
    /// <summary>
    /// Filled with the question's mathRep and shown only at the VH stage.
    /// </summary>
    public Text EquationText;

    /// <summary>
    /// Hidden at the start of every question and shown once SetupQuestion builds the visual.
    /// </summary>
    public GameObject VisualHintTarget;

    /// <summary>
    /// Landscape-only alternates. The Normal pair is used while subquestions are answered and the
    /// VisualHint pair at the VH stage. In portrait mode they are never toggled.
    /// </summary>
    public GameObject LSNormalMainQuestion;
    public GameObject LSVisualHintMainQuestion;
    public GameObject LSNormalTopbar;
    public GameObject LSVisualHintTopbar;

    #region Private variables
    /// <summary>
    /// Created lazily by SetupQuestionPopup. It is used both from the main thread and from the
    /// LoadNextQuestion worker thread.
    /// </summary>
    private QuestionPopup _questionPopup;
    private Question _currentQuestion;
    /// <summary>
    /// Filled by the LoadNextQuestion worker thread and consumed by ShowQuestion.
    /// _nextQuestionPlayerId records the player it was loaded for, so AskQuestion can discard it if
    /// the player changed.
    /// </summary>
    private Question _nextQuestion;
    private string _nextQuestionPlayerId;
    /// <summary>
    /// Index into _subquestions. It reaches _subquestions.Count once every subquestion has been
    /// answered, which is the signal SetupQuestion and NextSubquestion use to switch to the main
    /// question.
    /// </summary>
    private int _subquestionIndex = 0;
    private List<SubquestionItem> _subquestions = new List<SubquestionItem>();

    private SyranexVisualHintCreator _visualHintCreator;

    /// <summary>
    /// The player's choice for each subquestion, in order. It is null when the question has no
    /// subquestions, and is passed unchanged to QuestionPopup.AnswerQuestion.
    /// </summary>
    private List<int> _subQuestionAnswers;

    private Question _testQuestion;
    /// <summary>
    /// Decoded VH template for the current question. It is null until ShowSubtopicBox loads it or
    /// SetupQuestion loads it on demand.
    /// </summary>
    private Hashtable _questionHash;

    private SyranexSettings _settings;

    /// <summary>
    /// Entities picked at random by PrepareTemplate for the current question. They are cleared and
    /// refilled per question and handed to SyranexParser and SetupQuestionVisual, so text and
    /// visual name the same entities.
    /// </summary>
    private List<SyranexSettings.QuestionEntity> _questionEntityCharacters = new List<SyranexSettings.QuestionEntity>();
    private List<SyranexSettings.QuestionEntity> _questionEntityCharactersHeight = new List<SyranexSettings.QuestionEntity>();
    private List<SyranexSettings.QuestionEntity> _questionEntityPowerUps = new List<SyranexSettings.QuestionEntity>();
    private List<SyranexSettings.QuestionEntity> _questionEntityObstacles = new List<SyranexSettings.QuestionEntity>();
    private List<SyranexSettings.QuestionEntity> _questionEntityObstaclesHeight = new List<SyranexSettings.QuestionEntity>();
    private List<SyranexSettings.QuestionEntity> _questionEntityPathways = new List<SyranexSettings.QuestionEntity>();
    private List<SyranexSettings.QuestionEntity> _questionEntityLocations = new List<SyranexSettings.QuestionEntity>();

    /// <summary>
    /// Operator sprites loaded once in Awake and chosen by code in GetSymbolSpriteFromInt.
    /// </summary>
    private Sprite SymbolAdd;
    private Sprite SymbolSubtract;
    private Sprite SymbolMultiply;
    private Sprite SymbolDivide;
    private Sprite SymbolFraction;
    private Sprite SymbolDifferent;

    /// <summary>
    /// _isRewardQuestion holds for the whole question, including its subquestions and the final
    /// Reset. _questionLoading is true while a worker thread is fetching, so the wait loop in
    /// ShowQuestion does not start a second load.
    /// </summary>
    private bool _isRewardQuestion;
    private bool _questionLoading;

    /// <summary>
    /// Seconds spent on each answer, one entry per subquestion plus one for the main question. The
    /// list is cleared when ShowQuestion finishes and each entry is measured from
    /// _questionStartTime.
    /// </summary>
    private List<float> _questionAnswerTimes = new List<float>();
    private float _questionStartTime;

    #endregion

    /// <summary>
    /// Loads the settings asset on first use and caches it on INSTANCE, so it needs Awake to have
    /// set INSTANCE. Later calls return the cached object without touching Resources.
    /// </summary>
    public SyranexSettings GetSyranexSettings() {
        if (INSTANCE._settings == null) {
            INSTANCE._settings = (SyranexSettings)Resources.Load("Syranex/SyranexSettings", typeof(SyranexSettings));
        }
        return INSTANCE._settings;
    }

    void Awake() {
        // A duplicate destroys only this component, not its GameObject, and skips all setup below.
        if (INSTANCE != null) {
            Debug.LogWarning("Multiple instances of SyranexQuestions detected. Removing this one.");
            UnityEngine.Object.Destroy(this);
        }
        else {
            INSTANCE = this;
            // The visual-hint creator must sit on the same GameObject; many methods here
            // dereference it without a null check.
            _visualHintCreator = GetComponent <SyranexVisualHintCreator>();

            SymbolAdd = Resources.Load<Sprite>("Syranex/Images/math_plus");
            SymbolSubtract = Resources.Load<Sprite>("Syranex/Images/math_subtraction");
            SymbolMultiply = Resources.Load<Sprite>("Syranex/Images/math_multiplication");
            SymbolDivide = Resources.Load<Sprite>("Syranex/Images/math_divide");
            SymbolFraction = Resources.Load<Sprite>("Syranex/Images/math_fraction");
            SymbolDifferent = Resources.Load<Sprite>("Syranex/Images/math_lessgreat");

            // Loading the settings here means PrepareTemplate and the parser calls normally find
            // _settings already set.
            GetSyranexSettings();
        }
    }


    /// <summary>
    /// Builds a fixed question whose X and Y variables come from the arguments, lays out its VH for
    /// one second, clears it, then restarts itself with X or Y raised by one in turn. For example,
    /// (1,1,false) leads to (2,1,true), then (2,2,false), and so on with no end condition.
    /// </summary>
    private IEnumerator TestVisualHintValues(int x, int y, bool lastIncreasedX) {
        _testQuestion = new Question();
        _testQuestion.text = "asd";
        _testQuestion.options = new List<string>() { "45", "33", "12" };
        _testQuestion.answer = 1;
        _testQuestion.tag = "distance";
        _testQuestion.VHName = "addition1";
        _testQuestion.varVals = new Dictionary<string, string>();
        _testQuestion.varVals.Add("X", x.ToString());
        _testQuestion.varVals.Add("Y", y.ToString());

        List<SubquestionItem> subquestions = new List<SubquestionItem>();

        SubquestionItem q1 = new SubquestionItem();
        q1.sqtext = "What type of question is this?";
        q1.options = new List<string>() { "+", "-", "<>"};
        q1.answer = 2;
        q1.sqtype = 1;
        subquestions.Add(q1);

        SubquestionItem q2 = new SubquestionItem();
        q2.sqtext = "How many?";
        q2.options = new List<string>() { "48", "36", "56" };
        q2.answer = 0;
        subquestions.Add(q2);

        SubquestionItem q3 = new SubquestionItem();
        q3.sqtext = "How much?";
        q3.options = new List<string>() { "48", "36", "56" };
        q3.answer = 2;
        subquestions.Add(q3);

        _testQuestion.sqList = subquestions;

        // Must run before SetupQuestionVisual below, since it fills the entity lists passed there.
        PrepareTemplate(_testQuestion);
        string loadTemplateString = "Syranex/VisualHints/Json/" + _testQuestion.tag.ToLower() + "/" + _testQuestion.VHName.ToLower();

        TextAsset jsonText = (TextAsset)Resources.Load(loadTemplateString, typeof(TextAsset));
        _questionHash = Json.JsonDecode(jsonText.text) as Hashtable;

        GetComponent<SyranexVisualHintCreator>().SetupQuestionVisual(_questionHash,
                                                                    _testQuestion,
                                                                    _settings,
                                                                    _questionEntityCharacters,
                                                                    _questionEntityCharactersHeight,
                                                                    _questionEntityPowerUps,
                                                                    _questionEntityObstacles,
                                                                    _questionEntityObstaclesHeight,
                                                                    _questionEntityPathways,
                                                                    _questionEntityLocations);

        yield return new WaitForSeconds(1f);
        _visualHintCreator.ResetPanel();

        // The flag flips on each call, so the two values grow alternately.
        if (lastIncreasedX) {
            y++;
        } else {
            x++;
        }

        StartCoroutine(TestVisualHintValues(x, y, !lastIncreasedX));
    }

    /// <summary>
    /// Sets up a reference to the Syranex MathLab question pop-up.
    /// </summary>
    private void SetupQuestionPopup() {
        // Runs once. Later calls reuse the popup, so ResetPanel is subscribed only once and Reset
        // is not triggered twice per question.
        if (_questionPopup == null) {
            _questionPopup = gameObject.AddComponent<QuestionPopup>();
            // Hiding the popup after an answer is reported is what closes this panel, through
            // ResetPanel and Reset.
            _questionPopup.HideQuestionPopup += ResetPanel;
            _questionPopup.CorrectAnswerSceneId = 1;
            _questionPopup.WrongAnswerSceneId = 1;
        }
    }

    public void AskQuestion(bool isRewardQuestion) {
        // A question preloaded for another player, before a player was picked or made, is not theirs.
        if (_nextQuestion != null && _nextQuestionPlayerId != SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayerId()) {
            ResetNextQuestion();
        }
        // The load screen appears only in preload mode when nothing is ready. ShowQuestion tests
        // the same condition to decide whether to step the load percentage.
        if(SHOULDPRELOAD && _nextQuestion == null) {
            SyranexLoadScreen.INSTANCE.ToggleLoadScreen(true);
        }
        // The rest is a coroutine because it may wait for the preload and paces the load screen.
        StartCoroutine(ShowQuestion(isRewardQuestion));
    }

    /// <summary>
    /// Ask a question and make all the syranex visuals from it.
    /// </summary>
    private IEnumerator ShowQuestion(bool isRewardQuestion) {
        // Captured first because _nextQuestion is cleared further down, while the later
        // load-screen steps still depend on whether a wait happened.
        var showLoadScreen = _nextQuestion == null;
        _isRewardQuestion = isRewardQuestion;
        // In landscape mode each question starts in the normal layout; SetupQuestion switches to
        // the VisualHint pair at the VH stage.
        if (!_visualHintCreator.IsPortraitMode) {
            LSNormalMainQuestion.SetActive(true);
            LSVisualHintMainQuestion.SetActive(false);
            LSNormalTopbar.SetActive(true);
            LSVisualHintTopbar.SetActive(false);
        }

        if (SHOULDPRELOAD) {
            if(showLoadScreen) {
                SyranexLoadScreen.INSTANCE.SetLoadPercentage(0.05f);
                yield return new WaitForSeconds(0.1f);
                // Polls every 0.1 s and starts LoadNextQuestion whenever no load is running. If a
                // load ends with an error and leaves _nextQuestion null, another load is started.
                while (_nextQuestion == null) {
                    if (!_questionLoading) {
                        StartCoroutine(INSTANCE.LoadNextQuestion());
                    }
                    SyranexLoadScreen.INSTANCE.FlashLoadText();
                    yield return new WaitForSeconds(0.1f);
                }
                SyranexLoadScreen.INSTANCE.ShowLoadText();
                SyranexLoadScreen.INSTANCE.SetLoadPercentage(0.1f);
                yield return new WaitForSeconds(0.1f);
            }
            // Taking the preloaded question and clearing the slot lets the LoadNextQuestion call
            // at the end fetch a fresh one.
            _currentQuestion = _nextQuestion;
            _nextQuestion = null;
            if (showLoadScreen) {
                SyranexLoadScreen.INSTANCE.SetLoadPercentage(0.45f);
                yield return new WaitForSeconds(0.1f);
            }
        }
        else {
            // Non-preload path. It asks the popup on the main thread with no player and the grade
            // from SyranexMathlab.
            SetupQuestionPopup();
            var subtopicId = SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayer().subtopicId;
            _currentQuestion = _questionPopup.AskQuestion(null, GetComponent<SyranexMathlab>().GetGrade());
            // If the question's subtopic differs from the player's stored one, the player record
            // is updated in a separate coroutine that this one does not wait for.
            if (!_currentQuestion.subtopicId.Equals(subtopicId)) {
                StartCoroutine(SyranexRegistration.INSTANCE.GetUserRegistration().SetPlayerSubtopic(_currentQuestion.subtopicId, SyranexLoadScreen.INSTANCE.ErrorText));
            }
        }

        // Reward counter and collected text are refreshed only for reward questions; otherwise the
        // counter is hidden.
        if (isRewardQuestion) {
            RewardCounter.gameObject.SetActive(true);
            RewardCounter.text = SyranexRewardSystem.GetQuestionCounterText();
            TopBarText.text = SyranexRewardSystem.GetCollectedText(false);
        }
        else {
            RewardCounter.gameObject.SetActive(false);
        }
        SyranexAudioManager.PlayMusic = false;

        // The VH target and equation stay hidden until SetupQuestion reaches the main question's
        // VH stage.
        VisualHintTarget.SetActive(false);
        EquationText.gameObject.SetActive(false);

        QuestionPanel.SetActive(true);

        Question questionToAnswer = _currentQuestion;
        // With subquestions, the first subquestion is shown and answered first, and the main
        // question's own options wait until all are done.
        if (_currentQuestion.sqList.Count > 0) {
            if (showLoadScreen) {
                SyranexLoadScreen.INSTANCE.SetLoadPercentage(0.55f);
                yield return new WaitForSeconds(0.1f);
            }
            // Run before the parse at QuestionText2 so the entity lists match this question; the
            // same lists later feed the visual.
            PrepareTemplate(_currentQuestion);
            // Clearing the old hash makes SetupQuestion load the template itself if it is reached
            // before ShowSubtopicBox finishes.
            _questionHash = null;
            _subQuestionAnswers = new List<int>();

            _subquestions = _currentQuestion.sqList;
            _subquestionIndex = 0;
            // Converted to a Question so SetupQuestion and NextSubquestion can handle it like a
            // main question.
            questionToAnswer = SubquestionToQuestion(_subquestions[_subquestionIndex]);

            SubQuestionNumberText.gameObject.SetActive(true);
            QuestionText2.transform.parent.gameObject.SetActive(true);
            SubQuestionNumberText.transform.parent.parent.gameObject.SetActive(true);
            QuestionText2.text = SyranexParser.ParseQuestionText(questionToAnswer.text, _currentQuestion, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            SubQuestionNumberText.text = "Question 1";

            // Runs alongside this coroutine. It plays the box animation and loads the VH template
            // about 4 s later.
            StartCoroutine(ShowSubtopicBox());
            if (showLoadScreen) {
                SyranexLoadScreen.INSTANCE.SetLoadPercentage(0.8f);
                yield return new WaitForSeconds(0.1f);
            }
        }
        else {
            // No subquestions. Both the number text and the subquestion text are hidden, and the
            // main question goes straight to the two- or three-option panel.
            _subQuestionAnswers = null;
            SubQuestionNumberText.gameObject.SetActive(false);
            QuestionText2.transform.parent.gameObject.SetActive(false);
            SubQuestionNumberText.transform.parent.parent.gameObject.SetActive(true);
            SubQuestionNumberText.transform.parent.gameObject.SetActive(true);
        }

        // Wide layout gets a taller main-question box at a fixed offset. SetupQuestion resizes it
        // again for the VH stage in portrait mode.
        if (SyranexRegistration.WIDERES) {
            QuestionText1.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(QuestionText1.transform.parent.GetComponent<RectTransform>().sizeDelta.x, 260);
            QuestionText1.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -250);
        }

        // The main question is parsed and shown even while subquestions are being answered, so it
        // stays on screen throughout.
        string mainQuestionText = SyranexParser.ParseQuestionText(_currentQuestion.text, _currentQuestion, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
        QuestionText1.text = mainQuestionText;

        if (!_visualHintCreator.IsPortraitMode) {
            LSVisualHintMainQuestion.transform.GetChild(0).GetComponent<Text>().text = mainQuestionText;
        }
        // questionToAnswer is either the first subquestion or the main question itself.
        SetupQuestion(questionToAnswer);
        // After a wait the load screen is closed with a 1.5 s pause. In preload mode, loading of
        // the following question always starts once this one is on screen.
        if (SHOULDPRELOAD) {
            if (showLoadScreen) {
                SyranexLoadScreen.INSTANCE.SetLoadPercentage(1);
                yield return new WaitForSeconds(0.1f);
                SyranexLoadScreen.INSTANCE.ToggleLoadScreen(false);
                yield return new WaitForSeconds(1.5f);
            }
            StartCoroutine(INSTANCE.LoadNextQuestion());
        }

        print("question pop-up called.");

        // Times are reset only after the frame ends, so the first recorded answer time starts once
        // setup has finished.
        yield return new WaitForEndOfFrame();

        _questionAnswerTimes.Clear();
        _questionStartTime = Time.time;
    }

    /// <summary>
    /// Starts a worker thread that calls QuestionPopup.AskQuestion for the current player and grade
    /// and stores the result in _nextQuestion, then polls until the thread ends and syncs the
    /// player's subtopic. If a question is already waiting, it starts nothing. Player and grade are
    /// read on the main thread and captured, since Unity component lookups belong on the main
    /// thread.
    /// </summary>
    public IEnumerator LoadNextQuestion() {
        SetupQuestionPopup();
        // Read before loading so it can be compared with the loaded question's subtopic.
        var subtopicId = SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayer().subtopicId;
        Thread thread = null;

        if (_nextQuestion == null) {
            var player = SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayer();
            // Recorded so AskQuestion can later drop a question loaded for a different player.
            _nextQuestionPlayerId = player.id;
            _questionLoading = true;
            var grade = GetComponent<SyranexMathlab>().GetGrade();
            thread = new Thread(() => {
                // A background thread does not keep the process alive if the app quits mid-load.
                Thread.CurrentThread.IsBackground = true;
                try {
                    _nextQuestion = _questionPopup.AskQuestion(player, grade);
                } catch (Exception e) {
                    Debug.LogError("Error in AskQuestion: " + e.Message + " with stack trace: " + e.StackTrace);
                }
                _questionLoading = false;
            });
            thread.Start();
        }

        if (thread != null) {
            // Checked once a second, so a finished preload can be noticed up to a second late.
            while (thread.IsAlive) {
                yield return new WaitForSeconds(1f);
            }

            // Skipped when the load failed and left _nextQuestion null.
            if (_nextQuestion != null && !_nextQuestion.subtopicId.Equals(subtopicId)) {
                StartCoroutine(SyranexRegistration.INSTANCE.GetUserRegistration().SetPlayerSubtopic(_nextQuestion.subtopicId, SyranexLoadScreen.INSTANCE.ErrorText));
            }
        }
    }

    /// <summary>
    /// Drops the preloaded question. In preload mode, the next AskQuestion then shows the load
    /// screen and fetches a fresh one.
    /// </summary>
    public void ResetNextQuestion() {
        _nextQuestion = null;
    }

    /// <summary>
    /// Plays the subquestion box animation after a 3 s delay. It then loads the visual hint JSON
    /// into _questionHash, which SetupQuestion needs once the subquestions are done (and loads
    /// itself when they are done sooner).
    /// </summary>
    private IEnumerator ShowSubtopicBox() {
        // The 3 s wait keeps the box animation from starting before the first subquestion is laid
        // out.
        SubquestionAnimator.SetBool("reset", true);

        yield return new WaitForSeconds(3);
        SyranexAudioManager.Instance.Play("subquestion");
        SubQuestionNumberText.transform.parent.gameObject.SetActive(true);
        SubquestionAnimator.SetBool("reset", false);

        yield return new WaitForSeconds(1);

        // Path follows the pattern Syranex/VisualHints/Json/<tag>/<VHName>, both lowercased. The
        // setup file used by PrepareTemplate lives in the setup subfolder instead.
        string loadTemplateString = "Syranex/VisualHints/Json/" + _currentQuestion.tag.ToLower() + "/" + _currentQuestion.VHName.ToLower();
        TextAsset jsonText = (TextAsset)Resources.Load(loadTemplateString, typeof(TextAsset));
        // The as-cast gives null if the JSON top level is not an object; SetupQuestion then
        // reloads it, because it tests only for null.
        _questionHash = Json.JsonDecode(jsonText.text) as Hashtable;
    }

    /// <summary>
    /// Switches every answer button in all three panels at once. They are disabled on each click
    /// and re-enabled by SetupQuestion for the next question or subquestion.
    /// </summary>
    private void ToggleAnswerButtons(bool enabled) {
        AnswerButtonText2_1.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonText2_2.transform.parent.GetComponent<Button>().interactable = enabled;

        AnswerButtonText3_1.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonText3_2.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonText3_3.transform.parent.GetComponent<Button>().interactable = enabled;

        AnswerButtonImg3_1.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonImg3_2.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonImg3_3.transform.parent.GetComponent<Button>().interactable = enabled;

        AnswerButtonTextVH_1.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonTextVH_2.transform.parent.GetComponent<Button>().interactable = enabled;
        AnswerButtonTextVH_3.transform.parent.GetComponent<Button>().interactable = enabled;
    }

    /// <summary>
    /// Sets one shared font size for a group of labels. Each label is normally measured by its
    /// length, but if any label is over 10 characters with several words and a word over 6
    /// characters, all are measured by their longest word. The size is startSize / (largest measure
    /// + 5), truncated. For example, labels "12", "345" and "7" give 600 / 8 = 75, or 62 in the
    /// wide layout.
    /// </summary>
    private IEnumerator SetAnswerTextSize(Text[] buttonTexts) {
        var bestFitSizes = new int[buttonTexts.Length];
        var useLongestWord = false;
        // Stops scanning as soon as one label switches the whole group to longest-word measuring.
        for (int i = 0; i < buttonTexts.Length && !useLongestWord; i++) {
            var words = buttonTexts[i].text.Split(' ');
            var length = buttonTexts[i].text.Length;
            var numberOfWords = words.Length;
            var longestWord = 0;
            for (int u = 0; u < words.Length; u++) {
                longestWord = Mathf.Max(longestWord, words[u].Length);
            }
            // For example, "fourteen apples" (15 characters, two words, longest 8) trips the
            // switch; paired with "three pears" (longest 5), the max is 8 and the size is 600 / 13
            // = 46.
            if (length > 10 && numberOfWords > 1 && longestWord > 6) {
                useLongestWord = true;
            }
        }
        for (int i = 0; i < buttonTexts.Length; i++) {
            if (useLongestWord) {
                var words = buttonTexts[i].text.Split(' ');
                var longestWord = 0;
                for (int u = 0; u < words.Length; u++) {
                    longestWord = Mathf.Max(longestWord, words[u].Length);
                }
                bestFitSizes[i] = longestWord;
            } else {
                bestFitSizes[i] = buttonTexts[i].text.Length;
            }
        }
        float startSize = 600;
        if (SyranexRegistration.WIDERES) {
            startSize = 500;
        }
        var minimumFontSize = (int)(startSize / (Mathf.Max(bestFitSizes) + 5));
        for (int i = 0; i < buttonTexts.Length; i++) {
            buttonTexts[i].fontSize = minimumFontSize;
        }
        // Sizes are applied before this yield; the coroutine only yields once at the end.
        yield return new WaitForEndOfFrame();
    }


    /// <summary>
    /// Re-enables the buttons and picks a panel. With subquestions all answered, it builds the VH
    /// visual, shows the equation and fills the VH buttons from three options. Otherwise it uses
    /// the two- or three-option panel by count. Any other count changes no panel, leaving the
    /// previous one as it was.
    /// </summary>
    private void SetupQuestion(Question questionToAnswer) {
        ToggleAnswerButtons(true);

        if (_currentQuestion.sqList.Count > 0 && _subquestionIndex >= _subquestions.Count) {
            // Fallback for a last subquestion answered before ShowSubtopicBox has loaded the
            // template.
            if (_questionHash == null)
                _questionHash = Json.JsonDecode(((TextAsset)Resources.Load("Syranex/VisualHints/Json/" + _currentQuestion.tag.ToLower() + "/" + _currentQuestion.VHName.ToLower(), typeof(TextAsset))).text) as Hashtable;
            _visualHintCreator.SetupQuestionVisual(_questionHash,
                                                   _currentQuestion,
                                                   _settings,
                                                   _questionEntityCharacters,
                                                   _questionEntityCharactersHeight,
                                                   _questionEntityPowerUps,
                                                   _questionEntityObstacles,
                                                   _questionEntityObstaclesHeight,
                                                   _questionEntityPathways,
                                                   _questionEntityLocations);

            // Landscape swaps to the VisualHint layout pair. Portrait under WIDERES moves the VH
            // buttons, equation and question box to fixed positions instead.
            if (!_visualHintCreator.IsPortraitMode) {
                LSNormalMainQuestion.SetActive(false);
                LSVisualHintMainQuestion.SetActive(true);
                LSNormalTopbar.SetActive(false);
                LSVisualHintTopbar.SetActive(true);
            } else if (SyranexRegistration.WIDERES) {
                AnswerButtonTextVH_1.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 124);
                AnswerButtonTextVH_2.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 124);
                AnswerButtonTextVH_3.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 124);

                AnswerButtonTextVH_1.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-240, 71);
                AnswerButtonTextVH_2.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 71);
                AnswerButtonTextVH_3.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(240, 71);

                EquationText.GetComponent<RectTransform>().anchoredPosition = new Vector2(EquationText.GetComponent<RectTransform>().anchoredPosition.x, 180);

                QuestionText1.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(QuestionText1.transform.parent.GetComponent<RectTransform>().sizeDelta.x, 200);
                QuestionText1.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -206);
            }

            VisualHintTarget.SetActive(true);
            EquationText.gameObject.SetActive(true);
            EquationText.text = _currentQuestion.mathRep;

            AnswersVHPanel.SetActive(true);
            Answers3Panel.SetActive(false);
            Answers2Panel.SetActive(false);

            // The VH stage reads options 0 to 2, so a question with subquestions needs at least
            // three main options. Options are parsed against the question itself rather than
            // _currentQuestion.
            AnswerButtonTextVH_1.text = SyranexParser.ParseQuestionText(questionToAnswer.options[0], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            AnswerButtonTextVH_2.text = SyranexParser.ParseQuestionText(questionToAnswer.options[1], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            AnswerButtonTextVH_3.text = SyranexParser.ParseQuestionText(questionToAnswer.options[2], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            StartCoroutine(SetAnswerTextSize(new[] { AnswerButtonTextVH_1, AnswerButtonTextVH_2, AnswerButtonTextVH_3 }));
        }
        else if (questionToAnswer.options.Count == 2) {
            AnswersVHPanel.SetActive(false);
            Answers3Panel.SetActive(false);
            Answers2Panel.SetActive(true);

            AnswerButtonText2_1.text = SyranexParser.ParseQuestionText(questionToAnswer.options[0], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            AnswerButtonText2_2.text = SyranexParser.ParseQuestionText(questionToAnswer.options[1], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            StartCoroutine(SetAnswerTextSize(new[] { AnswerButtonText2_1, AnswerButtonText2_2 }));
        }
        else if (questionToAnswer.options.Count == 3) {
            AnswersVHPanel.SetActive(false);
            Answers2Panel.SetActive(false);
            Answers3Panel.SetActive(true);

            string option1Text = SyranexParser.ParseQuestionText(questionToAnswer.options[0], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            string option2Text = SyranexParser.ParseQuestionText(questionToAnswer.options[1], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            string option3Text = SyranexParser.ParseQuestionText(questionToAnswer.options[2], questionToAnswer, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations);
            
            // Sublevel 1 comes from a subquestion's sqtype. Its options are integer codes shown as
            // operator images, with the text cleared. For example, option "4" shows
            // SymbolMultiply; int.Parse throws on non-integer option text.
            if(questionToAnswer.sublevel == 1) {
                AnswerButtonText3_1.text = string.Empty;
                AnswerButtonText3_2.text = string.Empty;
                AnswerButtonText3_3.text = string.Empty;

                AnswerButtonImg3_1.enabled = true;
                AnswerButtonImg3_2.enabled = true;
                AnswerButtonImg3_3.enabled = true;

                AnswerButtonImg3_1.sprite = GetSymbolSpriteFromInt(int.Parse(option1Text));
                AnswerButtonImg3_2.sprite = GetSymbolSpriteFromInt(int.Parse(option2Text));
                AnswerButtonImg3_3.sprite = GetSymbolSpriteFromInt(int.Parse(option3Text));
            }
            else {
                AnswerButtonText3_1.text = option1Text;
                AnswerButtonText3_2.text = option2Text;
                AnswerButtonText3_3.text = option3Text;
                StartCoroutine(SetAnswerTextSize(new[] { AnswerButtonText3_1, AnswerButtonText3_2, AnswerButtonText3_3 }));

                AnswerButtonImg3_1.enabled = false;
                AnswerButtonImg3_2.enabled = false;
                AnswerButtonImg3_3.enabled = false;
            }
        }
    }

    /// <summary>
    /// Proceed to the next subquestion.
    /// </summary>
    private void NextSubquestion(int answer) {
        // Handles one click. It records the time taken, then checks the answer against the current
        // subquestion while any remain, or against the main question. The VH markers are used for
        // the main question whenever it had subquestions, since that is the panel shown. The coin
        // animation, and with it any progress, starts only when ShowCorrectAnswer finds a marker.
        Transform coinPosition = null;
        var moreQuestions = false;

        var correct = false;

        // Restarting the clock here makes each entry the time since the previous answer.
        _questionAnswerTimes.Add(Time.time - _questionStartTime);
        _questionStartTime = Time.time;

        if (_currentQuestion.sqList.Count > 0 && _subquestionIndex < _subquestions.Count) {
            // Stored before comparison so the list keeps every subquestion answer in order, right
            // or wrong.
            _subQuestionAnswers.Add(answer);
            var sq = _subquestions[_subquestionIndex];
            var question = SubquestionToQuestion(sq);
            // The marker always shows the correct option, whichever one was clicked.
            coinPosition = ShowCorrectAnswer(question.answer, question.options.Count, false);
            if (question.answer == answer) {
                correct = true;
            }
            // Set for every subquestion, including the last; AnimateCoin then moves on to the main
            // question.
            moreQuestions = true;
        }
        else {
            if(_currentQuestion.answer == answer) {
                correct = true;
            }
            coinPosition = ShowCorrectAnswer(_currentQuestion.answer, _currentQuestion.options.Count, _currentQuestion.sqList.Count > 0);
        }

        if (coinPosition != null) {
            StartCoroutine(AnimateCoin(coinPosition.gameObject, moreQuestions, answer, correct));
        }
    }

    /// <summary>
    /// On a right answer, it plays a sound and moves AnimatingCoin over 0.5 s from the clicked
    /// button's coin to the top bar's origin while shrinking it. On a wrong answer, it plays a
    /// sound and may pause a second. Then it refreshes reward text, waits 0.2 s, and either
    /// schedules the next step or reports the final answer.
    /// </summary>
    private IEnumerator AnimateCoin(GameObject oldCoin, bool moreQuestions, int answer, bool correct) {
        if (correct) {
            SyranexAudioManager.Instance.Play("answer_right");

            Transform targetTransform = TopBarText.transform.parent;
            // In landscape with the VisualHint top bar active, the coin flies to that bar's "Coin"
            // child instead.
            if (!_visualHintCreator.IsPortraitMode && LSVisualHintTopbar.activeSelf) {
                targetTransform = LSVisualHintTopbar.transform.FindChild("Coin");
            }
            AnimatingCoin.transform.parent = targetTransform;

            Transform oldCoinParent = oldCoin.transform.parent;
            // Reparenting with the world position kept turns the old coin's anchoredPosition into
            // the target's coordinates, which is the start point read below. The old parent is
            // restored afterward.
            oldCoin.transform.parent = targetTransform;

            RectTransform coinRect = AnimatingCoin.GetComponent<RectTransform>();
            RectTransform oldCoinRect = oldCoin.GetComponent<RectTransform>();
            coinRect.anchoredPosition = oldCoinRect.anchoredPosition;
            coinRect.localScale = Vector3.one;
            AnimatingCoin.SetActive(true);

            Vector2 newPosition = Vector2.zero;
            var distance = Vector2.Distance(oldCoinRect.anchoredPosition, newPosition);

            var startTime = Time.time;
            Debug.Log("distance: " + distance + " start: " + oldCoinRect.anchoredPosition + " end: " + newPosition);
            // Runs while elapsed × 2 < 1, i.e. half a second, with t = elapsed × 2. At 0.25 s, t =
            // 0.5: the coin is halfway and its scale is 0.825.
            while ((Time.time - startTime) * 2 < 1) {
                yield return new WaitForEndOfFrame();

                var time = ((Time.time - startTime) * 2);
                coinRect.anchoredPosition = Vector2.Lerp(oldCoinRect.anchoredPosition, newPosition, time);
                coinRect.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.65f, 0.65f, 0.65f), time);
            }
            oldCoin.transform.parent = oldCoinParent;
            AnimatingCoin.SetActive(false);

            SyranexAudioManager.Instance.Play("coin_collect");

        }
        else {
            SyranexAudioManager.Instance.Play("answer_wrong");
            // The extra second applies only to the final answer and only when the reward system's
            // QuestionOverFlow reports true.
            if (!moreQuestions && SyranexRewardSystem.INSTANCE.QuestionOverFlow()) {
                yield return new WaitForSeconds(1f);
            }
        }
        // The second argument is true only for the main question's answer. Both top bars are
        // refreshed in landscape so whichever is active stays current.
        if (_isRewardQuestion) {
            SyranexRewardSystem.INSTANCE.AnsweredQuestion(correct, !moreQuestions);
            RewardCounter.text = SyranexRewardSystem.GetQuestionCounterText();
            TopBarText.text = SyranexRewardSystem.GetCollectedText(false);
            if (!_visualHintCreator.IsPortraitMode) {
                LSVisualHintTopbar.transform.FindChild("RewardText").GetComponent<Text>().text = SyranexRewardSystem.GetQuestionCounterText();
                LSVisualHintTopbar.transform.FindChild("Text (1)").GetComponent<Text>().text = SyranexRewardSystem.GetCollectedText(false);
            }
        }

        yield return new WaitForSeconds(0.2f);

        // Advances the index. While subquestions remain the next one is shown with its parsed
        // text; at the end the main question is shown and null text hides the subquestion box.
        if (moreQuestions) {
            var questionToAnswer = _currentQuestion;
            _subquestionIndex++;
            if (_subquestionIndex < _subquestions.Count) {
                questionToAnswer = SubquestionToQuestion(_subquestions[_subquestionIndex]);
                StartCoroutine(DelayQuestion(questionToAnswer, SyranexParser.ParseQuestionText(questionToAnswer.text, _currentQuestion, _settings, _questionEntityCharacters, _questionEntityCharactersHeight, _questionEntityPowerUps, _questionEntityObstacles, _questionEntityObstaclesHeight, _questionEntityLocations)));
            } else {
                StartCoroutine(DelayQuestion(questionToAnswer, null));
            }
        }
        else {
            // Final step. It sends the main answer plus subquestion answers and times to the
            // popup, whose hide event later triggers Reset.
            _questionPopup.AnswerQuestion(_currentQuestion, answer, _subQuestionAnswers, _questionAnswerTimes);
        }
    }

    /// <summary>
    /// Waits a second so the marker and coin stay visible, updates or hides the subquestion box,
    /// clears markers and sets up the next question. The number shown is index + 1, so index 1
    /// shows "Question 2".
    /// </summary>
    private IEnumerator DelayQuestion(Question questionToAnswer, string question2Text) {
        yield return new WaitForSeconds(1);

        if (string.IsNullOrEmpty(question2Text)) {
            SubQuestionNumberText.transform.parent.gameObject.SetActive(false);
            SubQuestionNumberText.transform.parent.parent.gameObject.SetActive(false);
        } else {
            QuestionText2.text = question2Text;
            SubQuestionNumberText.text = "Question " + (_subquestionIndex + 1);
        }
        HideCorrectAnswer();
        SetupQuestion(questionToAnswer);

        yield return new WaitForEndOfFrame();

        // Runs after the frame ends, once per subquestion advance, including the switch to the
        // main question.
        if (_isRewardQuestion) {
            SyranexRewardSystem.INSTANCE.SubquestionAnswered();
            RewardCounter.text = SyranexRewardSystem.GetQuestionCounterText();
            TopBarText.text = SyranexRewardSystem.GetCollectedText(false);
            if (!_visualHintCreator.IsPortraitMode) {
                LSVisualHintTopbar.transform.FindChild("RewardText").GetComponent<Text>().text = SyranexRewardSystem.GetQuestionCounterText();
                LSVisualHintTopbar.transform.FindChild("Text (1)").GetComponent<Text>().text = SyranexRewardSystem.GetCollectedText(false);
            }
        }
    }

    /// <summary>
    /// turn a Syranex.Core.Entities.Questions.SubquestionItem into a Syranex.Core.Entities.Questions.Question
    /// </summary>
    private Question SubquestionToQuestion(SubquestionItem sq) {
        // A subquestion's sqtype becomes sublevel, which SetupQuestion checks for symbol buttons.
        // Its text is parsed against _currentQuestion by callers, while its options are parsed
        // against this object.
        return new Question() {
            text = sq.sqtext,
            answer = sq.answer,
            options = sq.options,
            sublevel = sq.sqtype
        };
    }

    /// <summary>
    /// Used when an answer button is clicked.
    /// </summary>
    public void AnswerQuestion0() {
        AnswerQuestion(0);
    }

    /// <summary>
    /// Used when an answer button is clicked.
    /// </summary>
    public void AnswerQuestion1() {
        AnswerQuestion(1);
    }

    /// <summary>
    /// Used when an answer button is clicked.
    /// </summary>
    public void AnswerQuestion2() {
        AnswerQuestion(2);
    }

    /// <summary>
    /// Called when the player press an answer.
    /// </summary>
    private void AnswerQuestion(int answer) {
        // Disabled before anything else so further clicks during the marker and coin animation are
        // ignored.
        ToggleAnswerButtons(false);

        NextSubquestion(answer);
    }

    /// <summary>
    /// Returns the transform of Coin
    /// </summary>
    private Transform ShowCorrectAnswer(int answerNumber, int optionCount, bool showVisualHint) {
        // The VH flag chooses the VH markers whatever the option count; otherwise the count picks
        // the set. It returns the "Coin" sibling under the marker's parent, or null when the index
        // or count has no marker, such as answer 2 with two options, or four options.
        if (showVisualHint) {
            switch (answerNumber) {
                case 0:
                    CorrectImageVH_1.SetActive(true);
                    return CorrectImageVH_1.transform.parent.FindChild("Coin");
                case 1:
                    CorrectImageVH_2.SetActive(true);
                    return CorrectImageVH_2.transform.parent.FindChild("Coin");
                case 2:
                    CorrectImageVH_3.SetActive(true);
                    return CorrectImageVH_3.transform.parent.FindChild("Coin");
            }
        } else if (optionCount == 2) {
            switch (answerNumber) {
                case 0:
                    CorrectImage2_1.SetActive(true);
                    return CorrectImage2_1.transform.parent.FindChild("Coin");
                case 1:
                    CorrectImage2_2.SetActive(true);
                    return CorrectImage2_2.transform.parent.FindChild("Coin");
            }
        } else if (optionCount == 3) {
            switch (answerNumber) {
                case 0:
                    CorrectImage3_1.SetActive(true);
                    return CorrectImage3_1.transform.parent.FindChild("Coin");
                case 1:
                    CorrectImage3_2.SetActive(true);
                    return CorrectImage3_2.transform.parent.FindChild("Coin");
                case 2:
                    CorrectImage3_3.SetActive(true);
                    return CorrectImage3_3.transform.parent.FindChild("Coin");
            }
        }
        return null;
    }

    /// <summary>
    /// Hide all the correct-answer markers for the answers.
    /// </summary>
    private void HideCorrectAnswer() {
        // Clears the markers of all three panels, so it does not matter which panel was used.
        CorrectImage2_1.SetActive(false);
        CorrectImage2_2.SetActive(false);

        CorrectImage3_1.SetActive(false);
        CorrectImage3_2.SetActive(false);
        CorrectImage3_3.SetActive(false);

        CorrectImageVH_1.SetActive(false);
        CorrectImageVH_2.SetActive(false);
        CorrectImageVH_3.SetActive(false);
    }

    /// <summary>
    /// Subscribed to HideQuestionPopup in SetupQuestionPopup; it starts Reset whatever the flag
    /// says.
    /// </summary>
    private void ResetPanel(bool correct) {
        StartCoroutine(Reset());
    }

    /// <summary>
    /// Clears markers and the VH visual, waits for the frame to end before hiding the panel, then
    /// asks the reward system for the next question when this was a reward question.
    /// </summary>
    private System.Collections.IEnumerator Reset() {
        HideCorrectAnswer();
        _visualHintCreator.ResetPanel();

        yield return new WaitForEndOfFrame();

        QuestionPanel.SetActive(false);
        if (_isRewardQuestion) {
            SyranexRewardSystem.INSTANCE.GoToNextQuestion();
        }
    }

    /// <summary>
    /// Loads the setup JSON from the tag's setup folder, clears all seven entity lists, and for
    /// each key present picks the count given there. Entries are chosen first from the main
    /// settings list without repeats, up to its size, then any remainder from the matching Default
    /// list without repeats. Any exception is logged and the lists may stay partly filled while
    /// callers go on.
    /// </summary>
    void PrepareTemplate(Question question) {
        try {
            string loadTemplateString = "Syranex/VisualHints/Json/" + question.tag.ToLower() + "/setup/" + question.VHName.ToLower();


            TextAsset jsonText = (TextAsset)Resources.Load(loadTemplateString, typeof(TextAsset));
            Debug.Log("Load VH template: " + loadTemplateString);

            Hashtable setupQuestionHash = Json.JsonDecode(jsonText.text) as Hashtable;

            // Settings may still be unset if this runs before Awake finished loading them.
            if (_settings == null) {
                GetSyranexSettings();
            }

            _questionEntityCharacters.Clear();
            _questionEntityCharactersHeight.Clear();
            _questionEntityPowerUps.Clear();
            _questionEntityObstacles.Clear();
            _questionEntityObstaclesHeight.Clear();
            _questionEntityPathways.Clear();
            _questionEntityLocations.Clear();

            if (setupQuestionHash.ContainsKey("characters")) {
                // The count is whatever SyranexVisualHintCreator.GetValue returns for the entry
                // and this question, cast to int.
                int charactersCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["characters"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                // Redraws until an unused index comes up, so each pick is distinct. For example, a
                // count of 5 with three Characters takes all three in random order, then two
                // distinct DefaultCharacters.
                while (i < _settings.Characters.Count && i < charactersCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.Characters.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityCharacters.Add(_settings.Characters[index]);
                }
                // The set is cleared because the remainder indexes a different list; indices only
                // need to be distinct within each list.
                chosenNormalList.Clear();
                while (i < charactersCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultCharacters.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityCharacters.Add(_settings.DefaultCharacters[index]);
                }
            }

            // Same pattern as characters, drawing from CharactersHeight then
            // DefaultCharactersHeight.
            if (setupQuestionHash.ContainsKey("hcharacters")) {
                int charactersCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["hcharacters"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                while (i < _settings.CharactersHeight.Count && i < charactersCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.CharactersHeight.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityCharactersHeight.Add(_settings.CharactersHeight[index]);
                }
                chosenNormalList.Clear();
                while (i < charactersCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultCharactersHeight.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityCharactersHeight.Add(_settings.DefaultCharactersHeight[index]);
                }
            }

            // Same pattern, PowerUps then DefaultPowerUps.
            if (setupQuestionHash.ContainsKey("powerups")) {
                int powerUpCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["powerups"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                while (i < _settings.PowerUps.Count && i < powerUpCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.PowerUps.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityPowerUps.Add(_settings.PowerUps[index]);
                }
                chosenNormalList.Clear();
                while (i < powerUpCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultPowerUps.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityPowerUps.Add(_settings.DefaultPowerUps[index]);
                }
            }

            // Same pattern, Obstacles then DefaultObstacles.
            if (setupQuestionHash.ContainsKey("obstacles")) {
                int obstacleCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["obstacles"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                while (i < _settings.Obstacles.Count && i < obstacleCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.Obstacles.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityObstacles.Add(_settings.Obstacles[index]);
                }
                chosenNormalList.Clear();
                while (i < obstacleCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultObstacles.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityObstacles.Add(_settings.DefaultObstacles[index]);
                }
            }

            // Same pattern, ObstaclesHeight then DefaultObstaclesHeight.
            if (setupQuestionHash.ContainsKey("hobstacles")) {
                int obstacleCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["hobstacles"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                while (i < _settings.ObstaclesHeight.Count && i < obstacleCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.ObstaclesHeight.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityObstaclesHeight.Add(_settings.ObstaclesHeight[index]);
                }
                chosenNormalList.Clear();
                while (i < obstacleCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultObstaclesHeight.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityObstaclesHeight.Add(_settings.DefaultObstaclesHeight[index]);
                }
            }

            // Same pattern, Pathways then DefaultPathways. These entities feed only the VH visual,
            // not the text parser.
            if (setupQuestionHash.ContainsKey("pathways")) {
                int pathwayCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["pathways"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                while (i < _settings.Pathways.Count && i < pathwayCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.Pathways.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityPathways.Add(_settings.Pathways[index]);
                }
                chosenNormalList.Clear();
                while (i < pathwayCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultPathways.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityPathways.Add(_settings.DefaultPathways[index]);
                }
            }

            // Same pattern, Locations then DefaultLocations.
            if (setupQuestionHash.ContainsKey("locations")) {
                int locationCount = (int)SyranexVisualHintCreator.GetValue(setupQuestionHash["locations"], question);

                HashSet<int> chosenNormalList = new HashSet<int>();

                var i = 0;
                while (i < _settings.Locations.Count && i < locationCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.Locations.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityLocations.Add(_settings.Locations[index]);
                }
                chosenNormalList.Clear();
                while (i < locationCount) {
                    var index = 0;
                    do {
                        index = UnityEngine.Random.Range(0, _settings.DefaultLocations.Count);
                    } while (chosenNormalList.Contains(index));
                    i++;
                    chosenNormalList.Add(index);
                    _questionEntityLocations.Add(_settings.DefaultLocations[index]);
                }
            }
        }
        catch (Exception e) {
            Debug.LogError(e.Message + " "+e.StackTrace);
        }
    }

    /// <summary>
    /// Maps codes 0 to 5 to the operator sprites loaded in Awake; any other code, including
    /// negatives, falls back to SymbolAdd.
    /// </summary>
    private Sprite GetSymbolSpriteFromInt(int input) {
        switch (input) {
            case 0:
                return SymbolAdd;
            case 1:
                return SymbolSubtract;
            case 2:
                return SymbolDifferent;
            case 3:
                return SymbolFraction;
            case 4:
                return SymbolMultiply;
            case 5:
                return SymbolDivide;
        }
        return SymbolAdd;
    }
}
