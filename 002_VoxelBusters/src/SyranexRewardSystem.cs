/*
 * Runs a session of questions that earn a reward, in one of three modes chosen by the Start method
 * used: a currency goal, a fixed reward whose progress survives in PlayerPrefs, or open-ended
 * single questions. Each Start method resets the counters and shows StartPanel. StartQuestions
 * then asks through SyranexQuestions, callers report each answer to AnsweredQuestion, and
 * GoToNextQuestion chooses between another question, the end panel and payout. The counters are
 * static, so the static text helpers read the same session. AllQuestionsCompleted raises
 * RewardEvent with correct answers times the per-question value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SyranexRewardSystem : MonoBehaviour {

	/// <summary>
	/// Static, like the counters below, and read by the static text helpers.
	/// </summary>
	private static int _questionsToAnswer = 3;
    private static int _rigthAnswers, _wrongAnswers;
    private static int _questionCurrencyValue;
    private bool _singleQuestions;
    private bool _fixedReward;

	public static SyranexRewardSystem INSTANCE { get; private set; }

	public delegate void RewardHandler(string rewardId, int totalRewardAmount);
	public event RewardHandler RewardEvent;

	public delegate void GiveUpEvent();
	public event GiveUpEvent giveUpEvent;

    public delegate void QuestionAnsweredHandler(string rewardId);
    public event QuestionAnsweredHandler QuestionAnsweredEvent;


    public GameObject StartPanel, EndPanel, CorrectPanel, CompletePanel;
    public GameObject NoButton;
    public GameObject YesButtonOne;
    public GameObject YesButtonTwo;
    public GameObject MathlabButtonOne;
    public GameObject MathlabButtonTwo, GetCoinsEnd;
    public Text StartText, EndText, CorrectText, CorrectTextFixedReward, CompleteText;

    private string _rewardId;

	void Awake()
	{
		if(INSTANCE == null)
		{
			INSTANCE = this;
		}
		else
		{
			Debug.LogWarning("Multiple instances of SyranexRewardSystem detected. Removing this one.");
			Destroy(this);
		}
	}

    public void StartWithTargetCurrencyGoal(string rewardId, int currencyGoal, int currentCurrency, int questionCurrencyValue, string suffix, bool showNoButton)
    {
		SyranexAudioManager.IN_UI = true;
        _rigthAnswers = 0;
        _wrongAnswers = 0;
        _rewardId = rewardId;
        _singleQuestions = false;
		_fixedReward = false;
        _questionCurrencyValue = questionCurrencyValue;
        // Example: goal 100, current 35 and value 10 give 65 / 10 = 6.5, rounded up to 7 questions
        // and shown as "Answer 7 questions Win 70 diamonds".
        _questionsToAnswer = Mathf.CeilToInt((currencyGoal - currentCurrency) / (float)_questionCurrencyValue);
        StartText.text = "Answer " + _questionsToAnswer + " questions Win " + _questionsToAnswer * _questionCurrencyValue + " diamonds" + (String.IsNullOrEmpty(suffix) ? String.Empty : suffix);
        SetupYesNoButtons(showNoButton);
        StartPanel.SetActive(true);
        SyranexUI.Instance.Toggle(true);
    }

	public void StartWithFixedReward(string rewardId, int numberOfQuestions, string rewardText, int rewardValue, bool showNoButton)
	{
		SyranexAudioManager.IN_UI = true;
		// Right answers saved under "SyranexReward-" plus the id resume an earlier, unfinished
		// session.
		_rigthAnswers = PlayerPrefs.GetInt("SyranexReward-" + rewardId, 0);
		_wrongAnswers = 0;
		_rewardId = rewardId;
		_singleQuestions = false;
		_fixedReward = true;
		// This is integer division: a reward of 50 over 3 questions gives 16 each, so the payout
		// is 48. numberOfQuestions must not be 0.
		_questionCurrencyValue = rewardValue / numberOfQuestions;
		_questionsToAnswer = numberOfQuestions;
		// Shows only the questions still owed; for example, 3 questions with 1 saved gives "Answer
		// 2 questions".
		StartText.text = "Answer " + (_questionsToAnswer - _rigthAnswers) + " questions Win " + rewardText ;
		SetupYesNoButtons(showNoButton);
		StartPanel.SetActive(true);
		SyranexUI.Instance.Toggle(true);
	}

    public void StartWithSingleQuestions(string rewardId, int questionCurrencyValue, bool showNoButton)
    {
		SyranexAudioManager.IN_UI = true;
        _rigthAnswers = 0;
        _wrongAnswers = 0;
        _rewardId = rewardId;
        _singleQuestions = true;
		_fixedReward = false;
        _questionCurrencyValue = questionCurrencyValue;
        // One right answer meets the target, so any correct answer reported with finished set
        // reaches the complete panel.
        _questionsToAnswer = 1;
        StartText.text = "Answer questions to win more diamonds";
        SetupYesNoButtons(showNoButton);
        StartPanel.SetActive(true);
        SyranexUI.Instance.Toggle(true);
    }

    private void SetupYesNoButtons(bool showNoButton)
    {
        // With a No button, YesButtonOne goes beside it; without one, YesButtonTwo is shown alone.
        if (showNoButton)
        {
            NoButton.SetActive(true);
            YesButtonOne.SetActive(true);
            YesButtonTwo.SetActive(false);
        }
        else
        {
            NoButton.SetActive(false);
            YesButtonOne.SetActive(false);
            YesButtonTwo.SetActive(true);
        }
    }

	public void GoToMathlab() {
		SyranexAudioManager.Instance.Play("buttonclick");
		SyranexAudioManager.PlayMusic = true;
		GetComponent<SyranexMathlab>().ShowMathlabPanel();
    }

    public void StartQuestions()
    {
        StartPanel.SetActive(false);
		SyranexAudioManager.Instance.Play("buttonclick");
		AskNextQuestion();
    }

    public void ContinueQuestions()
    {
        EndPanel.SetActive(false);
		SyranexAudioManager.Instance.Play("buttonclick");
		AskNextQuestion();
    }

    public void GiveUp()
    {
		SyranexAudioManager.IN_UI = false;
        StartPanel.SetActive(false);
        EndPanel.SetActive(false);
        // Outside fixed mode, anything already earned is paid out through AllQuestionsCompleted,
        // which also closes the UI. In fixed mode nothing is paid, and the saved progress is kept.
        if (!_fixedReward && _rigthAnswers * _questionCurrencyValue > 0)
        {
            AllQuestionsCompleted();
        }
        else
        {
			SyranexUI.Instance.Toggle(false);
			SyranexAudioManager.PlayMusic = true;
        }
		SyranexAudioManager.Instance.Play("buttonclick");
		// giveUpEvent fires after either branch.
		if(giveUpEvent != null)
		{
			giveUpEvent.Invoke();
		}
	}

	public bool QuestionOverFlow()
	{
		// Example: 4 right answers against a target of 3 returns true; single-question mode always
		// returns false.
		return (_rigthAnswers > _questionsToAnswer && !_singleQuestions);
	}

    public void AnsweredQuestion(bool correct, bool finished)
    {
        if (correct)
        {
            _rigthAnswers += 1;

            // A lifetime correct-answer count kept in PlayerPrefs, separate from the session
            // counter.
            int correctanswers = PlayerPrefs.GetInt("syranex_correctanswers", 0);
            correctanswers += 1;
            PlayerPrefs.SetInt("syranex_correctanswers", correctanswers);
            PlayerPrefs.Save();
        }
        else
        {
            _wrongAnswers += 1;
        }

        // Needs the target met and finished set to true; in single-question mode a wrong answer
        // never reaches the complete panel.
        if ((_rigthAnswers >= _questionsToAnswer && finished) && ((correct) || (!correct && !_singleQuestions)))
        {
            SyranexAudioManager.Instance.Play("highscore_win");
            CompleteText.text = GetCollectedText(true);
            CompletePanel.SetActive(true);
        }
        else if (correct && _singleQuestions)
        {
            // The fixed-reward layout shows the progress counter with the coin hidden; the other
            // layout shows the amount earned with the coin.
            if (_fixedReward)
            {
                CorrectTextFixedReward.text = GetQuestionCounterText();
                CorrectText.gameObject.SetActive(false);
                CorrectTextFixedReward.gameObject.SetActive(true);
                CorrectPanel.transform.FindChild("Coin").gameObject.SetActive(false);
            }
            else
            {
                CorrectText.text = GetCollectedText(true);
                CorrectText.gameObject.SetActive(true);
                CorrectTextFixedReward.gameObject.SetActive(false);
                CorrectPanel.transform.FindChild("Coin").gameObject.SetActive(true);
            }
            CorrectPanel.SetActive(true);
        }
		if(correct && _fixedReward)
		{
			// Saved after every correct answer so StartWithFixedReward can resume;
			// AllQuestionsCompleted resets it to 0.
			PlayerPrefs.SetInt("SyranexReward-" + _rewardId, _rigthAnswers);
			PlayerPrefs.Save();
		}
		if(QuestionAnsweredEvent != null)
		{
			// Fired for every answer, right or wrong, with the current reward id.
			QuestionAnsweredEvent.Invoke(_rewardId);
		}
        Debug.Log("Questions answered correctly: " + _rigthAnswers + "/" + _questionsToAnswer + ". Attempts: " + (_rigthAnswers + _wrongAnswers));
    }

    public void SubquestionAnswered()
    {
        CorrectPanel.SetActive(false);
    }

    public void GoToNextQuestion()
    {
        CompletePanel.SetActive(false);
        CorrectPanel.SetActive(false);
        // Outside single-question mode, meeting the target pays out at once.
        if (_rigthAnswers >= _questionsToAnswer && !_singleQuestions)
        {
            AllQuestionsCompleted();
        }
        else if (_rigthAnswers + _wrongAnswers < _questionsToAnswer && (_rigthAnswers + _wrongAnswers) % 5 != 0 && !_singleQuestions)
        {
            AskNextQuestion();
        }
        else
        {
            // Single-question mode always lands here and shows the amount collected so far.
            if (_singleQuestions)
            {
                EndText.gameObject.SetActive(false);
                GetCoinsEnd.SetActive(true);
                GetCoinsEnd.transform.FindChild("Text").GetComponent<Text>().text = GetCollectedText(true);
            }
            else
            {
                EndText.gameObject.SetActive(true);
                GetCoinsEnd.SetActive(false);
                EndText.text = GetQuestionCounterText();
            }
            EndPanel.SetActive(true);
        }
    }

    public void AllQuestionsCompleted()
    {
		if(_fixedReward)
		{
			// Cleared so the next fixed-reward offer with this id starts from zero.
			PlayerPrefs.SetInt("SyranexReward-" + _rewardId, 0);
			PlayerPrefs.Save();
		}
		if(RewardEvent != null)
		{
			// Example: 3 right answers at 16 each pays 48.
			RewardEvent.Invoke(_rewardId, _rigthAnswers * _questionCurrencyValue);
		}
        SyranexUI.Instance.Toggle(false);
		SyranexAudioManager.PlayMusic = true;

    }

    /// <summary>
    /// This reads INSTANCE, so it fails if called before any SyranexRewardSystem has woken up.
    /// </summary>
    public static string GetQuestionCounterText()
    {
        if(INSTANCE._singleQuestions)
        {
            return _rigthAnswers.ToString();
        }

        // Gives, for example, "2 / 7"; single-question mode has no meaningful target, so only the
        // count is returned above.
        return _rigthAnswers + " / " + _questionsToAnswer;
    }

    public static string GetCollectedText(bool largeFont)
    {
        // Both branches give the same amount and differ only in the spaces before it; 4 right
        // answers at 10 each gives "+    40".
        if (largeFont)
        {
            return "+    " + _rigthAnswers * _questionCurrencyValue;
        }
        else
        {
            return "+      " + _rigthAnswers * _questionCurrencyValue;
        }
    }

    private void AskNextQuestion()
    {
        SyranexQuestions.INSTANCE.AskQuestion(true);
    }
}
