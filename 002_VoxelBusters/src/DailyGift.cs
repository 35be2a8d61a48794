using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Gives lives on a cooldown that grows with the number of gifts already collected.
/// </summary>
public class DailyGift : MonoBehaviour
{
    private EventDelegate dailyGiftGet;

    public TimerButton[] dailygiftTimerButtons;
    int earnedTimes = 0;
    private int cooldown;
    /// <summary>
    /// Cooldowns are indexed by gifts collected so far (the first entry is before any gift); from
    /// the fourth gift on, the last entry repeats.
    /// </summary>
    public int[] cooldowns = new int[] { 0, 360, 720, 21600, 43200 };

    void Start()
    {
        earnedTimes = SaveGame.instance.LoadKeyValueInt("dge", 0);
        SetTimerCooldown();
    }

    public void ClickDailyGiftButton()
    {
        // Clicks while the countdown runs are ignored.
        if (DailyGiftTimer.instance.IsCountdownStarted())
        {
            Debug.LogWarning("Tried to click daily gift button but gift timer is still running");
            return;
        }

        GetDailyGift();
        

    }

    public void GetDailyGift()
    {


        StartCoroutine(WaitAllReady());
        

    }

    private IEnumerator WaitAllReady()
    {
        Debug.Log("Getting daily gift!");
        // Wait until button registered and timer started
        while(LivesController.instance == null || DailyGiftTimer.instance == null || !DailyGiftTimer.instance.started)
        {
            yield return null;
        }
        // Counted first, so the countdown uses the cooldown for the gifts collected with this one, as
        // Start picks it after a restart.
        earnedTimes++;
        SetTimerCooldown();
        DailyGiftTimer.instance.StartCountdown(false, true);

        foreach (var t in dailygiftTimerButtons)
        {
            if (t != null)
            {
                t.CountdownReached();
            }
        }

        // The first gift ever uses its own amount.
        if (earnedTimes == 1)
        {
            LivesController.instance.AddAmount(CurrencyAmounts.livesFromDailyGiftFirstTime, true);
        }
        else
        {
            LivesController.instance.AddAmount(CurrencyAmounts.livesFromDailyGift, true);
        }
        // Saved at once so the growing cooldown survives a restart.
        SaveGame.instance.SetKeyValue("dge", earnedTimes);

    }

    private void SetTimerCooldown()
    {
        if(earnedTimes < cooldowns.Length)
        {
            cooldown = cooldowns[earnedTimes];
        } else
        {
            cooldown = cooldowns[cooldowns.Length - 1];
        }
        DailyGiftTimer.instance.countTimerTo = cooldown;
    }
}
