using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Demo driver for the reward system. Coins only grow through RewardEvent and are cleared by
/// ResetCoins.
/// </summary>
public class SyranexExample : MonoBehaviour
{
    public int Coins;
    public Button AskCurrencyGoalButton;
    public Text CoinsText;

    // Use this for initialization
    void Start()
    {
        SyranexRegistration.INSTANCE.ShowSyranex();
        // Subscribing in Start relies on SyranexRewardSystem.INSTANCE having been set in an earlier
        // Awake.
        SyranexRewardSystem.INSTANCE.RewardEvent += CollectReward;
    }

    private void CollectReward(string rewardId, int rewardAmount)
    {
        Coins += rewardAmount;
        CoinsText.text = Coins.ToString();
        // 80 matches the revive target passed in AskCurrencyGoalQuestion, so the button is
        // disabled once the goal is already met.
        AskCurrencyGoalButton.interactable = Coins < 80;
    }

    public void ResetCoins()
    {
        // Ignore button presses while the Syranex overlay is open, so a second flow cannot start on
        // top of it.
        if (SyranexUI.Instance.IsEnabled())
            return;
            
        Coins = 0;
        CoinsText.text = "0";
        AskCurrencyGoalButton.interactable = Coins < 80;
    }


    public void AskSingleQuestion()
    {
        if (SyranexUI.Instance.IsEnabled())
            return;

        SyranexRewardSystem.INSTANCE.StartWithSingleQuestions("gameover", 10, false);
    }
    public void AskCurrencyGoalQuestion()
    {
        if (SyranexUI.Instance.IsEnabled())
            return;

        SyranexRewardSystem.INSTANCE.StartWithTargetCurrencyGoal("revive", 80, Coins, 10, " to revive", true);
    }

    public void OpenShop()
    {
        if (SyranexUI.Instance.IsEnabled())
            return;

        SyranexShop.INSTANCE.OpenShop();
    }

    public void BackToMathlab()
    {
        if (SyranexUI.Instance.IsEnabled())
            return;

        SyranexMathlab.Instance.ShowMathlabPanel();
    }
}
