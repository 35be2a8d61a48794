/*
 * Drives a statistics screen for one player: it fetches a Summary for the selected grade from a
 * StatisticManager and spreads it over a summary line, a filtered list of subtopic rows and two
 * WMG graphs. ShowStatisticsPanel resets the filters to Weekly and Strong, syncs the three toggle
 * groups, then either shows the sign-up panel or draws the statistics. The public Set* handlers
 * change one filter and redraw only what depends on it, while the _dontSet* flags let the Setup*
 * methods move toggles from code without those handlers reloading. The registration's UpdatedUser
 * event also redraws the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Syranex.LearningAPI.UI;
using Syranex.Core.Entities;
using Syranex.Core.Entities.Statistic;
using Syranex.LearningAPI.BusinessLogicLayer;

public class SyranexStatistics : MonoBehaviour {

    /// <summary>
    /// Chooses which Summary series feeds the progress graph.
    /// </summary>
    public enum TimePeriod {
        Weekly,
        Monthly,
        Quarterly
    }

    /// <summary>
    /// Band of correct-answer percent used to filter the rating rows: Strong is 80 and above, Good
    /// is 60 up to below 80, Weak is below 60.
    /// </summary>
    public enum Skill {
        Strong,
        Good,
        Weak
    }

    /// <summary>
    /// Cloned once per subtopic that passes the skill filter; it must have a child "Panel" holding
    /// children "Subtopic", "Percentage" and "GradePercentage".
    /// </summary>
    public GameObject RatingsPrefab;
    /// <summary>
    /// Appended after the rows on every redraw, even when no row passes the filter.
    /// </summary>
    public GameObject RatingsEndPrefab;
    public RectTransform ScrollContent;
    public GameObject StatisticsPanel;
    public GameObject UpdateUserPanel;
    public GameObject AlertPanel;

    public InputField EmailField;
    public InputField PasswordField;
    public Button SignupButton;
    public Button BackButton;

    /// <summary>
    /// One toggle per grade 1 to 5; SetupGrade turns on the one matching Grade and turns the rest
    /// off.
    /// </summary>
    public Toggle Grade1Toggle;
    public Toggle Grade2Toggle;
    public Toggle Grade3Toggle;
    public Toggle Grade4Toggle;
    public Toggle Grade5Toggle;

    public Toggle WeeklyToggle;
    public Toggle MonthlyToggle;
    public Toggle QuarterlyToggle;

    public Toggle StrongToggle;
    public Toggle GoodToggle;
    public Toggle WeakToggle;

	public Text NumberOfQuestionsText;
	public Text PercentageCorrectText;

	/// <summary>
	/// Must have at least 12 points, because UpdateProgressGraph writes indices 0 to 11 and reads
	/// each point's x.
	/// </summary>
	public WMG_Series ProgressGraphSeries;
	/// <summary>
	/// Personal percentages for the three question styles at points 0 to 2;
	/// QuestionStyleGraphSeries2 holds the grade-wide percentages at the same points.
	/// </summary>
	public WMG_Series QuestionStyleGraphSeries1;
    public WMG_Series QuestionStyleGraphSeries2;

    public Text AlertMessageText;
    public Text AlertHeaderText;
    public Text ProgressXAxisType;
    /// <summary>
    /// One label per progress column, at least 12; a label is hidden when its column has no data.
    /// </summary>
    public Text[] ProgressColumnNumbers;

    /// <summary>
    /// Raised when a Setup* method is about to switch a toggle from off to on; the next handler of
    /// that group that finds its toggle on clears it and skips its sound and reload.
    /// </summary>
    private bool _dontSetGrade = false;
    private bool _dontSetTime = false;
    private bool _dontSetSkill = false;
    /// <summary>
    /// Set through SetLoading; while true, EnableButtons keeps the sign-up button disabled whatever
    /// the fields hold.
    /// </summary>
    private bool _loading = false;

    public int Grade { get; private set; }
    public TimePeriod TimeP { get; private set; }
    public Skill SkillLevel { get; private set; }
    private StatisticManager _statManager;

    /// <summary>
    /// The summary last passed to UpdateStatisticsPanel; it is null until then, and every Setup*
    /// drawing method reads it.
    /// </summary>
    private Summary _summary;
    /// <summary>
    /// Every row and end marker UpdateRatings has put under ScrollContent, kept so the next call
    /// can destroy them.
    /// </summary>
    private List<GameObject> RatingObjects = new List<GameObject>();

    /// <summary>
    /// Creates the manager GetSummary uses and subscribes UpdatedUser to the registration's update
    /// event; GetSummary needs this to have run first.
    /// </summary>
    void Start()
    {
        _statManager = new StatisticManager();
        SyranexRegistration.INSTANCE.GetUserRegistration().UpdatedUser += UpdatedUser;
    }

    /// <summary>
    /// Hides this screen and its sign-up panel, then shows the SyranexMathlab component on the same
    /// GameObject.
    /// </summary>
    public void BackToMathlab()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        StatisticsPanel.SetActive(false);
        UpdateUserPanel.SetActive(false);
        GetComponent<SyranexMathlab>().ShowMathlabPanel();
    }

    /// <summary>
    /// Closes the alert and shows the back button again.
    /// </summary>
    public void HideErrorPanel()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        AlertPanel.SetActive(false);
        BackButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Order matters: filters are reset and toggles synced before any drawing, so a Set* handler
    /// reached while the toggles move finds its flag raised and does not redraw from a stale or
    /// null _summary. When signedUp is false no summary is fetched and only the sign-up panel is
    /// added.
    /// </summary>
    public void ShowStatisticsPanel(int grade, bool signedUp)
    {
        Grade = grade;
        TimeP = TimePeriod.Weekly;
        SkillLevel = Skill.Strong;
        SetupSkill();
        SetupTimePeriod();
        SetupGrade();
        if (!signedUp)
        {
            UpdateUserPanel.SetActive(true);
        } else
        {
            UpdateStatisticsPanel(GetSummary());
        }
        StatisticsPanel.SetActive(true);
    }

    /// <summary>
    /// Asks the manager for the current player's summary at the current Grade; a null result
    /// becomes an empty Summary, whose null arrays the Setup* methods swap for empty ones, so the
    /// screen draws empty instead of failing.
    /// </summary>
    private Summary GetSummary()
    {
        return _statManager.GetSummary(SyranexRegistration.INSTANCE.GetUserRegistration().GetPlayerId(), Grade) ?? new Summary();
    }

    /// <summary>
    /// Stores the summary and redraws every part of the panel from it.
    /// </summary>
    public void UpdateStatisticsPanel(Summary summary)
    {
        _summary = summary;
        SetupPanel();
    }

    /// <summary>
    /// Passes both field values and the sign-up panel to the registration's SignupUpdate; this
    /// method does not redraw anything itself, UpdatedUser does when the registration raises its
    /// event.
    /// </summary>
    public void SignupUser()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        SyranexRegistration.INSTANCE.GetUserRegistration().SignupUpdate(EmailField.text, PasswordField.text, UpdateUserPanel);
    }

    /// <summary>
    /// Refetches the summary for the current Grade and redraws the whole panel.
    /// </summary>
    void UpdatedUser()
    {
        UpdateStatisticsPanel(GetSummary());
    }

    /// <summary>
    /// Records the loading state and re-evaluates the sign-up button at once.
    /// </summary>
    public void SetLoading(Boolean state)
    {
        _loading = state;
        EnableButtons();
    }

    /// <summary>
    /// The button is interactable only when not loading and both fields hold at least one
    /// character; for example, a filled email with an empty password keeps it disabled.
    /// </summary>
    public void EnableButtons()
    {
        Debug.Log("ENABLEBUTTONS METHOD " + _loading + "::: "+SignupButton + " email: " + EmailField + " pass: " + PasswordField);
        if (!_loading && EmailField.text.Length>0 && PasswordField.text.Length > 0)
        {
            SignupButton.interactable = true;
        } else
        {
            SignupButton.interactable = false;
        }
    }

    /// <summary>
    /// The two graphs are drawn by coroutines, so they change a tenth of a second after the summary
    /// line and rows.
    /// </summary>
    private void SetupPanel()
    {
        SetupSummary();
        SetupRatings();
        SetupProgressGraph();
        SetupQuestionStyleGraph();
    }

    private void SetupRatings()
    {
        UpdateRatings(_summary.Subtopics ?? new SubtopicSummary[] { });
    }

    /// <summary>
    /// Shows the overall count and percent, which do not depend on the chosen period.
    /// </summary>
    private void SetupSummary()
    {
        UpdateSummary(_summary.QuestionsAnswered, (float)_summary.CorrectPercent);
    }

    /// <summary>
    /// A null series for the chosen period becomes empty, which zeroes every column; the axis label
    /// changes at once while the points change after the coroutine's delay.
    /// </summary>
    private void SetupProgressGraph()
    {
        switch (TimeP)
        {
            case TimePeriod.Weekly:
                StartCoroutine(UpdateProgressGraph(_summary.Weekly ?? new ASummary[] { }));
                ProgressXAxisType.text = "Weekly";
                break;
            case TimePeriod.Monthly:
                StartCoroutine(UpdateProgressGraph(_summary.Monthly ?? new ASummary[] { }));
                ProgressXAxisType.text = "Monthly";
                break;
            case TimePeriod.Quarterly:
                StartCoroutine(UpdateProgressGraph(_summary.Quarterly ?? new ASummary[] { }));
                ProgressXAxisType.text = "Quarterly";
                break;
        }
    }

    private void SetupQuestionStyleGraph()
    {
        StartCoroutine(UpdateQuestionStyleGraph(_summary.Style ?? new SubtopicSummary[] { }));
    }




    /// <summary>
    /// Old rows are destroyed first so repeated calls don't stack them. A subtopic gets a row only
    /// if its CorrectAnswersPercent falls in the SkillLevel band: 75 shows under Good only, 80
    /// under Strong only, 59 under Weak only. Rows keep the array's order.
    /// </summary>
    private void UpdateRatings(SubtopicSummary[] subtopics)
    {
        foreach (GameObject ratingObj in RatingObjects)
        {
            Destroy(ratingObj);
        }
        RatingObjects.Clear();
        for (var i = 0; i < subtopics.Length; i++)
        {
            var display = false;
            switch (SkillLevel)
            {
                case Skill.Weak:
                    if (subtopics[i].CorrectAnswersPercent<60)
                    {
                        display = true;
                    }
                    break;
                case Skill.Good:
                    if (subtopics[i].CorrectAnswersPercent>=60 && subtopics[i].CorrectAnswersPercent<80)
                    {
                        display = true;
                    }
                    break;
                case Skill.Strong:
                    if (subtopics[i].CorrectAnswersPercent>=80)
                    {
                        display = true;
                    }
                    break;
            }
            if (display)
            {
                var ratingsObject = Instantiate(RatingsPrefab);
                ratingsObject.transform.SetParent(ScrollContent);
                ratingsObject.transform.localScale = Vector3.one;
                RatingObjects.Add(ratingsObject);
                // Children are looked up by name; each text is filled only when that child has a
                // Text component.
                var panel = ratingsObject.transform.FindChild("Panel");
                var subtopicText = panel.FindChild("Subtopic").GetComponent<Text>();
                if (subtopicText != null)
                {
                    subtopicText.text = subtopics[i].Name;
                }
                var percentageText = panel.FindChild("Percentage").GetComponent<Text>();
                if (percentageText != null)
                {
                    percentageText.text = subtopics[i].CorrectAnswersPercent + "%";
                }

                var gradePercentageText = panel.FindChild("GradePercentage").GetComponent<Text>();
                if (gradePercentageText != null)
                {
                    gradePercentageText.text = subtopics[i].GradeAnswersPercent + "%";
                }
            }
        }
        // Added even when no subtopic matched, and tracked in RatingObjects so the next call
        // removes it.
        var ratingsEndObject = Instantiate(RatingsEndPrefab);
        ratingsEndObject.transform.SetParent(ScrollContent);
        ratingsEndObject.transform.localScale = Vector3.one;
        RatingObjects.Add(ratingsEndObject);
    }

    private void UpdateSummary(int numberOfQuestions, float percentage)
    {
        NumberOfQuestionsText.text = numberOfQuestions.ToString();
        PercentageCorrectText.text = percentage + "%";
    }

    /// <summary>
    /// Waits 0.1 s, then writes exactly 12 points, keeping each point's x and replacing only y.
    /// Entries past the twelfth are ignored. For example, 5 values set points 0 to 4, while points
    /// 5 to 11 get y 0 and hidden labels.
    /// </summary>
    IEnumerator UpdateProgressGraph(ASummary[] values)
    {
        yield return new WaitForSeconds(.1f);
        for (int i = 0; i < 12; i++)
        {
            if (i < values.Length)
            {
                ProgressGraphSeries.SetValue(i, new Vector2(ProgressGraphSeries.pointValues[i].x, (float)values[i].CorrectAnswersPercent));
                ProgressColumnNumbers[i].enabled = true;
            }
            else
            {
                ProgressColumnNumbers[i].enabled = false;
                ProgressGraphSeries.SetValue(i, new Vector2(ProgressGraphSeries.pointValues[i].x, 0));
            }
        }
    }

    /// <summary>
    /// Styles are matched by exact name; a style absent from values stays 0 on both series, a
    /// repeated name lets the later entry win, and other names are ignored.
    /// </summary>
    IEnumerator UpdateQuestionStyleGraph(SubtopicSummary[] values)
    {
        yield return new WaitForSeconds(.1f);
        float IntegratedPersonal = 0;
        float IntegratedGrade = 0;
        float StandalonePersonal = 0;
        float StandaloneGrade = 0;
        float LanguagePersonal = 0;
        float LanguageGrade = 0;
        for (int i = 0; i < values.Length; i++)
        {
            switch (values[i].Name)
            {
                case "Integrated":
                    IntegratedPersonal = (float)values[i].CorrectAnswersPercent;
                    IntegratedGrade = (float)values[i].GradeAnswersPercent;
                    break;
                case "Standalone":
                    StandalonePersonal = (float)values[i].CorrectAnswersPercent;
                    StandaloneGrade = (float)values[i].GradeAnswersPercent;
                    break;
                case "Language":
                    LanguagePersonal = (float)values[i].CorrectAnswersPercent;
                    LanguageGrade = (float)values[i].GradeAnswersPercent;
                    break;
            }
        }

        // Indices 0, 1 and 2 hold Integrated, Standalone and Language; each series keeps its own x
        // values.
        QuestionStyleGraphSeries1.SetValue(0, new Vector2(QuestionStyleGraphSeries1.pointValues[0].x, IntegratedPersonal));
        QuestionStyleGraphSeries2.SetValue(0, new Vector2(QuestionStyleGraphSeries2.pointValues[0].x, IntegratedGrade));
        QuestionStyleGraphSeries1.SetValue(1, new Vector2(QuestionStyleGraphSeries1.pointValues[1].x, StandalonePersonal));
        QuestionStyleGraphSeries2.SetValue(1, new Vector2(QuestionStyleGraphSeries2.pointValues[1].x, StandaloneGrade));
        QuestionStyleGraphSeries1.SetValue(2, new Vector2(QuestionStyleGraphSeries1.pointValues[2].x, LanguagePersonal));
        QuestionStyleGraphSeries2.SetValue(2, new Vector2(QuestionStyleGraphSeries2.pointValues[2].x, LanguageGrade));
    }

    /// <summary>
    /// The flag is raised only when the target toggle was off, since turning an already-on toggle
    /// on changes nothing. The two toggles switched off need no flag, because their handlers act
    /// only when their toggle is on.
    /// </summary>
    private void SetupSkill()
    {
        switch (SkillLevel)
        {
            case Skill.Strong:
                if (!StrongToggle.isOn)
                {
                    _dontSetSkill = true;
                }
                StrongToggle.isOn = true;
                GoodToggle.isOn = false;
                WeakToggle.isOn = false;
                break;
            case Skill.Good:
                if (!GoodToggle.isOn)
                {
                    _dontSetSkill = true;
                }
                StrongToggle.isOn = false;
                GoodToggle.isOn = true;
                WeakToggle.isOn = false;
                break;
            case Skill.Weak:
                if (!WeakToggle.isOn)
                {
                    _dontSetSkill = true;
                }
                StrongToggle.isOn = false;
                GoodToggle.isOn = false;
                WeakToggle.isOn = true;
                break;
        }
    }

    /// <summary>
    /// Acts only when the Strong toggle is on, so switching away from Strong does nothing here. A
    /// flag raised by SetupSkill makes it skip the sound and redraw; either way the flag is
    /// cleared. A real choice redraws only the rating rows, the one part the skill filter affects.
    /// </summary>
    public void SetStrong()
    {
        if (StrongToggle.isOn)
        {
            if (!_dontSetSkill)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                SkillLevel = Skill.Strong;
                SetupRatings();
            }
            Debug.Log("strong clicked " + _dontSetSkill);
            _dontSetSkill = false;
        }
    }

    /// <summary>
    /// Same as SetStrong for the Good band.
    /// </summary>
    public void SetGood()
    {
        if (GoodToggle.isOn)
        {
            if (!_dontSetSkill)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                SkillLevel = Skill.Good;
                SetupRatings();
            }
            Debug.Log("good clicked " + _dontSetSkill);
            _dontSetSkill = false;
        }
    }

    /// <summary>
    /// Same as SetStrong for the Weak band.
    /// </summary>
    public void SetWeak()
    {
        if (WeakToggle.isOn)
        {
            if (!_dontSetSkill)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                SkillLevel = Skill.Weak;
                SetupRatings();
            }
            Debug.Log("weak clicked " + _dontSetSkill);
            _dontSetSkill = false;
        }
    }

    /// <summary>
    /// Same pattern as SetupSkill, for the period toggles and _dontSetTime.
    /// </summary>
    private void SetupTimePeriod()
    {
        switch (TimeP)
        {
            case TimePeriod.Weekly:
                if (!WeeklyToggle.isOn)
                {
                    _dontSetTime = true;
                }
                WeeklyToggle.isOn = true;
                MonthlyToggle.isOn = false;
                QuarterlyToggle.isOn = false;
                break;
            case TimePeriod.Monthly:
                if (!MonthlyToggle.isOn)
                {
                    _dontSetTime = true;
                }
                WeeklyToggle.isOn = false;
                MonthlyToggle.isOn = true;
                QuarterlyToggle.isOn = false;
                break;
            case TimePeriod.Quarterly:
                if (!QuarterlyToggle.isOn)
                {
                    _dontSetTime = true;
                }
                WeeklyToggle.isOn = false;
                MonthlyToggle.isOn = false;
                QuarterlyToggle.isOn = true;
                break;
        }
    }

    /// <summary>
    /// A real choice redraws the summary line and the progress graph; flag handling matches
    /// SetStrong.
    /// </summary>
    public void SetWeekly()
    {
        if (WeeklyToggle.isOn)
        {
            if (!_dontSetTime)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                TimeP = TimePeriod.Weekly;
                SetupSummary();
                SetupProgressGraph();
            }
            _dontSetTime = false;
            Debug.Log("weekly clicked");
        }
    }

    /// <summary>
    /// Same as SetWeekly for the monthly series.
    /// </summary>
    public void SetMonthly()
    {
        if (MonthlyToggle.isOn)
        {
            if (!_dontSetTime)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                TimeP = TimePeriod.Monthly;
                SetupSummary();
                SetupProgressGraph();
            }
            _dontSetTime = false;
            Debug.Log("monthly clicked");
        }
    }

    /// <summary>
    /// Same as SetWeekly for the quarterly series.
    /// </summary>
    public void SetQuarterly()
    {
        if (QuarterlyToggle.isOn)
        {
            if (!_dontSetTime)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                TimeP = TimePeriod.Quarterly;
                SetupSummary();
                SetupProgressGraph();
            }
            _dontSetTime = false;
            Debug.Log("quarterly clicked");
        }
    }

    /// <summary>
    /// Same pattern as SetupSkill, for the five grade toggles and _dontSetGrade; a Grade outside 1
    /// to 5 leaves every toggle as it was and raises no flag.
    /// </summary>
    private void SetupGrade()
    {
        switch (Grade)
        {
            case 1:
                if (!Grade1Toggle.isOn)
                {
                    _dontSetGrade = true;
                }
                Grade1Toggle.isOn = true;
                Grade2Toggle.isOn = false;
                Grade3Toggle.isOn = false;
                Grade4Toggle.isOn = false;
                Grade5Toggle.isOn = false;
                break;

            case 2:
                if (!Grade2Toggle.isOn)
                {
                    _dontSetGrade = true;
                }
                Grade1Toggle.isOn = false;
                Grade2Toggle.isOn = true;
                Grade3Toggle.isOn = false;
                Grade4Toggle.isOn = false;
                Grade5Toggle.isOn = false;
                break;

            case 3:
                if (!Grade3Toggle.isOn)
                {
                    _dontSetGrade = true;
                }
                Grade1Toggle.isOn = false;
                Grade2Toggle.isOn = false;
                Grade3Toggle.isOn = true;
                Grade4Toggle.isOn = false;
                Grade5Toggle.isOn = false;
                break;

            case 4:
                if (!Grade4Toggle.isOn)
                {
                    _dontSetGrade = true;
                }
                Grade1Toggle.isOn = false;
                Grade2Toggle.isOn = false;
                Grade3Toggle.isOn = false;
                Grade4Toggle.isOn = true;
                Grade5Toggle.isOn = false;
                break;

            case 5:
                if (!Grade5Toggle.isOn)
                {
                    _dontSetGrade = true;
                }
                Grade1Toggle.isOn = false;
                Grade2Toggle.isOn = false;
                Grade3Toggle.isOn = false;
                Grade4Toggle.isOn = false;
                Grade5Toggle.isOn = true;
                break;
        }
    }

    /// <summary>
    /// Unlike the period and skill handlers, a grade change refetches the summary for the new grade
    /// and redraws the whole panel; flag handling matches SetStrong.
    /// </summary>
    public void SetGrade1()
    {
        if (Grade1Toggle.isOn)
        {
            if (!_dontSetGrade)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                Grade = 1;
                UpdateStatisticsPanel(GetSummary());
            }
            _dontSetGrade = false;
            Debug.Log("grade clicked: 1");
        }
    }

    /// <summary>
    /// Same as SetGrade1 for grade 2.
    /// </summary>
    public void SetGrade2()
    {
        if (Grade2Toggle.isOn)
        {
            if (!_dontSetGrade)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                Grade = 2;
                UpdateStatisticsPanel(GetSummary());
            }
            _dontSetGrade = false;
            Debug.Log("grade clicked: 2");
        }
    }

    /// <summary>
    /// Same as SetGrade1 for grade 3.
    /// </summary>
    public void SetGrade3()
    {
        if (Grade3Toggle.isOn)
        {
            if (!_dontSetGrade)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                Grade = 3;
                UpdateStatisticsPanel(GetSummary());
            }
            _dontSetGrade = false;
            Debug.Log("grade clicked: 3");
        }
    }

    /// <summary>
    /// Same as SetGrade1 for grade 4.
    /// </summary>
    public void SetGrade4()
    {
        if (Grade4Toggle.isOn)
        {
            if (!_dontSetGrade)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                Grade = 4;
                UpdateStatisticsPanel(GetSummary());
            }
            _dontSetGrade = false;
            Debug.Log("grade clicked: 4");
        }
    }

    /// <summary>
    /// Same as SetGrade1 for grade 5.
    /// </summary>
    public void SetGrade5()
    {
        if (Grade5Toggle.isOn)
        {
            if (!_dontSetGrade)
            {
                SyranexAudioManager.Instance.Play("buttonclick");
                Grade = 5;
                UpdateStatisticsPanel(GetSummary());
            }
            _dontSetGrade = false;
            Debug.Log("grade clicked: 5");
        }
    }
}
