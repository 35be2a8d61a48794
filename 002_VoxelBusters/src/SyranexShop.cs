/*
 * Shows a shop panel of four reward goals that fill as correct answers are counted. Progress per
 * goal is read from PlayerPrefs under "SyranexReward-" plus the goal id. UpdateShop redraws the
 * four progress bars and labels when the shop opens and whenever the reward system reports an
 * answered question or a reward. Each goal button starts a fixed-reward flow in
 * SyranexRewardSystem with that id and goal count, and OpenShop and CloseShop switch the IN_UI
 * flag and the shared SyranexUI overlay together.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SyranexShop : MonoBehaviour
{
    public static SyranexShop INSTANCE;
    public GameObject ShopPanel;
    [Space(5)]
    public SyranexProgressBar JackpotProgress;
    public SyranexProgressBar SmallGoldProgress;
    public SyranexProgressBar MediumGoldProgress;
    public SyranexProgressBar LargeGoldProgress;
    [Space(5)]
    public Text JackpotButtonText;
    public Text SmallGoldButtonText;
    public Text MediumGoldButtonText;
    public Text LargeGoldButtonText;

    private void Awake()
    {
        // The first shop to wake becomes INSTANCE, which SyranexExample uses.
        if (INSTANCE == null)
        {
            INSTANCE = this;
        }
        else
        {
            Debug.LogWarning("Multiple instances of SyranexShop detected. Removing this one.");
            Destroy(this);
        }
    }

    // Use this for initialization
    void Start ()
    {
        // Start runs after every Awake, so the reward system's INSTANCE is set by then; both
        // handlers ignore their arguments and only redraw.
        SyranexRewardSystem.INSTANCE.QuestionAnsweredEvent += QuestionAnswered;
        SyranexRewardSystem.INSTANCE.RewardEvent += Reward;
    }

    private void QuestionAnswered(string rewardId)
    {
        UpdateShop();
    }
    private void Reward(string rewardId, int amount)
    {
        UpdateShop();
    }

    public void OpenShop()
    {
        // SyranexExample checks SyranexUI.Instance.IsEnabled() before acting on any of its
        // buttons.
        SyranexAudioManager.IN_UI = true;
        ShopPanel.SetActive(true);
        SyranexUI.Instance.Toggle(true);
        UpdateShop();
    }

    private void UpdateShop()
    {
        // Remaining is the goal minus the stored count, with 0 read when no key exists; for a
        // stored jackpot count of 7, jackpot is 13 and the bar gets 20 - 13 = 7.
        int jackpot = 20 - PlayerPrefs.GetInt("SyranexReward-jackpot", 0);
        int goldsmall = 5 - PlayerPrefs.GetInt("SyranexReward-goldsmall", 0);
        int goldmedium = 15 - PlayerPrefs.GetInt("SyranexReward-goldmedium", 0);
        int goldlarge = 30 - PlayerPrefs.GetInt("SyranexReward-goldlarge", 0);
        // Remaining equal to the full goal means nothing is counted yet, so the bar is hidden and
        // the label has no trailing line break.
        if (jackpot == 20)
        {
            JackpotButtonText.text = "20 Correct Answers";
            JackpotProgress.HideProgressBar();
        }
        else
        {
            JackpotButtonText.text = "20 Correct Answers\n";
            JackpotProgress.SetProgressBar(20 - jackpot);
        }

        if (goldsmall == 5)
        {
            SmallGoldButtonText.text = "5 Correct Answers";
            SmallGoldProgress.HideProgressBar();
        }
        else
        {
            SmallGoldButtonText.text = "5 Correct Answers\n";
            SmallGoldProgress.SetProgressBar(5 - goldsmall);
        }

        if (goldmedium == 15)
        {
            MediumGoldButtonText.text = "15 Correct Answers";
            MediumGoldProgress.HideProgressBar();
        }
        else
        {
            MediumGoldButtonText.text = "15 Correct Answers\n";
            MediumGoldProgress.SetProgressBar(15 - goldmedium);
        }

        if (goldlarge == 30)
        {
            LargeGoldButtonText.text = "30 Correct Answers";
            LargeGoldProgress.HideProgressBar();
        }
        else
        {
            LargeGoldButtonText.text = "30 Correct Answers\n\n";
            LargeGoldProgress.SetProgressBar(30 - goldlarge);
        }
    }

    public void CloseShop()
    {
        // Unlike OpenShop, closing also plays the click sound.
        SyranexAudioManager.IN_UI = false;
        ShopPanel.SetActive(false);
        SyranexUI.Instance.Toggle(false);
        SyranexAudioManager.Instance.Play("buttonclick");
    }

    public void Jackpot()
    {
        // The goal id must match the "SyranexReward-" key suffix read in UpdateShop. The jackpot
        // amount is random, between 100 inclusive and 300 exclusive.
        SyranexRewardSystem.INSTANCE.StartWithFixedReward("jackpot", 20, "the Jackpot!", UnityEngine.Random.Range(100, 300), true);
        SyranexAudioManager.Instance.Play("buttonclick");
    }
    public void GoldSmall()
    {
        // The second argument equals the goal UpdateShop subtracts from (5), and the id matches
        // its key suffix.
        SyranexRewardSystem.INSTANCE.StartWithFixedReward("goldsmall", 5, "30 gold", 30, true);
        SyranexAudioManager.Instance.Play("buttonclick");
    }
    public void GoldMedium()
    {
        SyranexRewardSystem.INSTANCE.StartWithFixedReward("goldmedium", 15, "120 gold", 120, true);
        SyranexAudioManager.Instance.Play("buttonclick");
    }
    public void GoldLarge()
    {
        SyranexRewardSystem.INSTANCE.StartWithFixedReward("goldlarge", 30, "300 gold", 300, true);
        SyranexAudioManager.Instance.Play("buttonclick");
    }
    public void GoToMathlab()
    {
        SyranexAudioManager.Instance.Play("buttonclick");
        // Expects SyranexMathlab on the same GameObject as the shop.
        GetComponent<SyranexMathlab>().ShowMathlabPanel();
    }
}
