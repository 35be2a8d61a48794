/*
 * Switches the game screen between the playing HUD and the results panel in response to the
 * "start_game", "player_win" and "player_loose" delegates. A game start shows gameOnUI, resets the
 * selected level's round meters and restarts a coroutine that writes the countdown into
 * inGameTimerText every quarter second. A win or a loss runs ResetUI, which stops that coroutine
 * and hides every result element. It then shows the level number, plus either the remaining time
 * at 100% or the completion percent, with best-time and record badges placed after the text. A win
 * also shows either the next-level or the no-next-level display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameScreenLogic : ScreenLogic
{
    public GameObject gameOverUI;
    public GameObject gameOnUI;
    public Text levelNumberText;
    public Text completeText;
    public Text timerText;
    public Text encouragementText;
    public GameObject timerTextDisplay;
    public GameObject levelRecord;
    public Text timerTextBest;
    public GameObject restartDisplay;
    public GameObject nextLevelDisplay;
    public GameObject noNextLevelDisplay;
    public Animation heartBounceAnimation;
    public Text inGameTimerText;
    private LevelController levelController;
    private LevelTimer levelTimer;
    private IEnumerator updateTimerText;
    public bool usePassedText = false;

    protected override void Awake()
    {
        base.Awake();
        this.levelController = FindObjectOfType<LevelController>();
        this.levelTimer = FindObjectOfType<LevelTimer>();
        // Created here so the StopCoroutine calls have a value to stop before the first game
        // starts.
        this.updateTimerText = UpdateTimerText();
        EventDelegateCreator eventDelegator = FindObjectOfType<EventDelegateCreator>();
        eventDelegator.GetEventDelegate("start_game").Register(StartGameCallback);
        eventDelegator.GetEventDelegate("player_loose").Register(PlayerLooseCallback);
        eventDelegator.GetEventDelegate("player_win").Register(PlayerWinCallback);
    }

    public override void EnableCallback()
    {
        if (!started) return;
        Debug.Log("Enable game screen!");
    }

    public void StartGameCallback()
    {
        Debug.Log("Game started");
        this.gameOverUI.SetActive(false);
        this.gameOnUI.SetActive(true);
        this.levelController.GetSelectedLevelObject().ResetRoundLevelMeters();
        StopCoroutine(updateTimerText);
        // A new enumerator is needed because starting the stopped one again would resume it, not
        // restart it.
        this.updateTimerText = UpdateTimerText();
        StartCoroutine(updateTimerText);
    }

    public void PlayerWinCallback()
    {
        ResetUI(true);
        // On the last level with noNextLevelDisplay assigned, only that display is shown; if it is
        // unassigned, nextLevelDisplay is shown even on the last level.
        if (noNextLevelDisplay != null && levelController.GetSelectedLevelObject().nextLevelObject == null) {
            noNextLevelDisplay.SetActive(true);
        } else if (nextLevelDisplay != null) {
            nextLevelDisplay.SetActive(true);
        }
    }

    public void PlayerLooseCallback()
    {
        UpdateGameScreen();
    }

    public void UpdateGameScreen()
    {
        ResetUI();
    }

    /// <summary>
    /// Passing false only hides all result elements and stops the timer text.
    /// </summary>
    public void ResetUI(bool displayLevelInfo = true)
    {
        if (this.updateTimerText != null) {
            StopCoroutine(updateTimerText);
        }
        this.gameOverUI.SetActive(true);
        this.gameOnUI.SetActive(false);
        if (nextLevelDisplay != null) {
            nextLevelDisplay.SetActive(false);
        }
        if (noNextLevelDisplay != null) {
            noNextLevelDisplay.SetActive(false);
        }
        this.encouragementText.gameObject.SetActive(false);
        this.completeText.gameObject.SetActive(false);
        this.levelRecord.SetActive(false);
        if (this.timerTextBest != null) {
            this.timerTextBest.gameObject.SetActive(false);
        }
        if (this.timerTextDisplay != null) {
            this.timerTextDisplay.SetActive(false);
        }

        if (!displayLevelInfo) return;

        var levelObject = levelController.GetSelectedLevelObject();
        float completePercent = levelObject.GetCompletePercent();
        // levelIndex is zero-based, so index 0 is shown as level 1.
        this.levelNumberText.text = Polyglot.Localization.Get("MENU_LABEL_LEVEL") + " " + (levelObject.levelIndex + 1);
        // The exact value 100 picks the time branch; any other value shows the percent instead.
        if (completePercent == 100) {
            if (timerTextDisplay != null) {
                this.timerTextDisplay.SetActive(true);
                this.timerText.text = levelTimer.GetCountdownLeftFormatted(true, true, true, true, true);
            }
            encouragementText.gameObject.SetActive(true);
            // The best-time badge needs both timerTextDisplay and timerTextBest to be assigned.
            if (levelObject.IsLevelTimeBest() && timerTextDisplay != null) {
                if (this.timerTextBest != null) {
                    this.timerTextBest.gameObject.SetActive(true);
                    var timerTextBestTransform = this.timerTextBest.GetComponent<RectTransform>();
                    var timerTextBestLocalPos = timerTextBestTransform.anchoredPosition;
                    // Places the badge 10 units past the timer text; a preferred width of 120
                    // gives x = 130.
                    timerTextBestLocalPos.x = this.timerText.preferredWidth + 10;
                    timerTextBestTransform.anchoredPosition = timerTextBestLocalPos;
                }
            }
        } else {
            this.completeText.gameObject.SetActive(true);
            this.completeText.text = levelObject.GetCompletePercent() + "%";
        }
        // This badge is checked outside the completion branch, so it can appear at 100% as well.
        if (levelObject.IsBestCompletePercent()) {
            this.levelRecord.SetActive(true);
            var levelRecordTransform = this.levelRecord.GetComponent<RectTransform>();
            var levelRecordLocalPos = levelRecordTransform.anchoredPosition;
            // Scales the text width and pulls back 20 units; width 80 at scale 1.5 gives x = 100.
            levelRecordLocalPos.x = this.completeText.preferredWidth * this.completeText.gameObject.transform.localScale.x - 20;
            levelRecordTransform.anchoredPosition = levelRecordLocalPos;
        }
    }

    IEnumerator UpdateTimerText()
    {
        // With no text assigned the coroutine ends at once, and the StopCoroutine calls then have
        // nothing running to stop.
        if (this.inGameTimerText == null) {
            yield break;
        }

        while (true) {
            // The text refreshes every 0.25 seconds, so it can be up to a quarter second behind
            // the timer.
            inGameTimerText.text = this.levelTimer.GetCountdownLeftFormatted(false, true, true, false, true);
            yield return new WaitForSeconds(0.25f);
        }
    }
}
