/*
 * Locks a button, along with any outside buttons, while a Timer counts down and shows the
 * remaining time. When the countdown is reached, it unlocks them and plays an after-cooldown
 * display and animation. Start finds the button, wires the clicks and starts WaitToRegister. That
 * coroutine polls each frame until the timer's countdown-reached delegate exists, registers on it,
 * and refreshes. RefreshUI chooses StartUpdating or StopUpdating from IsCountdownStarted.
 * OnDisable stops the coroutines, and OnEnable either restarts the registration or refreshes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimerButton : MonoBehaviour
{
    public GameObject timerCooldownDisplay;
    public Text timerCooldownText;
    public GameObject afterCooldownDisplay;
    public bool targetObjectElsewhere;
    public GameObject targetObject;
    private Button timerEnabledButton;
    public Button[] outsideButtons;
    public Timer timerToFollow;
    private IEnumerator updateTimerText;
    private bool registered = false;
    private bool canRegister = false;
    public Animation animationAfterCooldown;
    private IEnumerator waitToRegister;
    public GameObject timerTextContainer;
    private bool started = false;

    private void Start()
    {
        if (targetObjectElsewhere) {
            // The button comes from targetObject, and that object also becomes the after-cooldown
            // display.
            this.timerEnabledButton = targetObject.GetComponentsInChildren<Button>(true)[0];
            this.afterCooldownDisplay = targetObject;
        } else {
            this.timerEnabledButton = GetComponent<Button>();
            if (this.timerEnabledButton == null) {
                // Falls back to the first Button among the children, inactive ones included.
                this.timerEnabledButton = GetComponentsInChildren<Button>(true)[0];
            }
        }
        // The refresh runs a frame after the click, so it reads the timer state after every other
        // listener of that click has run.
        this.timerEnabledButton.onClick.AddListener(() => { ClickButton(); } );
        foreach (var button in outsideButtons) {
            button.onClick.AddListener(() => { ClickButton(); });
        }
        // A single enumerator is reused, so each StartCoroutine in StartUpdating resumes the same
        // text loop.
        this.updateTimerText = UpdateTimerText();
        this.waitToRegister = WaitToRegister();
        StartCoroutine(this.waitToRegister);
        this.started = true;
    }

    private IEnumerator WaitToRegister()
    {
        while (true) {
            if (this.timerToFollow.GetCountdownReachedEventDelegate() == null) {
                yield return null;
            } else {
                this.timerToFollow.GetCountdownReachedEventDelegate().Register(CountdownReached);
                break;
            }
        }
        this.registered = true;
        RefreshUI();
    }

    private void OnEnable()
    {
        // OnEnable runs before Start on the first enable, so the first registration is left to
        // Start.
        if (this.started && !this.registered) {
            this.waitToRegister = WaitToRegister();
            StartCoroutine(this.waitToRegister);
        } else if (this.registered) {
            // Brings the display up to date with any timer change made while disabled.
            RefreshUI();
        }
    }

    private void OnDisable()
    {
        if (this.registered) {
            StopUpdating();
        }
        // Stops a pending registration; OnEnable starts a new one if registration has not
        // finished.
        if (this.waitToRegister != null) {
            StopCoroutine(this.waitToRegister);
        }
    }

    public void ClickButton()
    {
        Debug.Log("Clicked timer button");
        StartCoroutine(WaitFrameBeforeRefresh());
    }

    public void CountdownReached()
    {
        Debug.Log("Timer countdown reached " + this);
        RefreshUI();
    }

    private IEnumerator WaitFrameBeforeRefresh()
    {
        yield return null;
        RefreshUI();
    }

    private void RefreshUI()
    {
        // Both displays are hidden first, and the branch below turns on the right one.
        if (this.timerCooldownDisplay != null) {
            this.timerCooldownDisplay.SetActive(false);
        }
        if (this.afterCooldownDisplay != null) {
            this.afterCooldownDisplay.SetActive(false);
        }
        if (this.timerToFollow.IsCountdownStarted()) {
            StartUpdating();
        } else {
            StopUpdating();
        }
    }

    private void StartUpdating()
    {
        // Coroutines cannot start on an inactive object, so nothing changes here; the RefreshUI in
        // OnEnable applies the state later.
        if (!gameObject.activeInHierarchy) return;
        Debug.Log("Start updating timer text " + this);
        this.timerEnabledButton.interactable = false;
        foreach (var button in outsideButtons) {
            button.interactable = false;
        }
        if (this.timerTextContainer != null) {
            this.timerTextContainer.SetActive(true);
        }
        if (this.animationAfterCooldown != null) {
            // Stopping the animation and resetting the scale to one keeps the cooldown view from
            // showing a half-played animation.
            this.animationAfterCooldown.Stop();
            this.animationAfterCooldown.transform.localScale = Vector3.one;
        }
        StartCoroutine(this.updateTimerText);
        if (this.timerCooldownDisplay != null) {
            this.timerCooldownDisplay.SetActive(true);
        }
        if (this.afterCooldownDisplay != null) {
            this.afterCooldownDisplay.SetActive(false);
        }
    }

    private void StopUpdating()
    {
        Debug.Log("Stop updating timer text " + this);
        this.timerEnabledButton.interactable = true;
        foreach (var button in outsideButtons) {
            button.interactable = true;
        }
        if (timerTextContainer) {
            this.timerTextContainer.SetActive(false);
        }

        // The cooldown text keeps its last value after the loop stops.
        StopCoroutine(this.updateTimerText);

        if (this.timerCooldownDisplay != null) {
            this.timerCooldownDisplay.SetActive(false);
        }
        if (this.afterCooldownDisplay != null) {
            this.afterCooldownDisplay.SetActive(true);
        }
        if (this.animationAfterCooldown != null) {
            this.animationAfterCooldown.enabled = false;
            this.animationAfterCooldown.enabled = true;
            this.animationAfterCooldown.Play();
        }
    }

    IEnumerator UpdateTimerText()
    {
        if (this.timerCooldownText == null) {
            yield break;
        }

        while (true) {
            this.timerCooldownText.text = this.timerToFollow.GetCountdownLeftFormatted(false, true, false, false, false);
            // The text refreshes every quarter second.
            yield return new WaitForSeconds(0.25f);
        }
    }
}
