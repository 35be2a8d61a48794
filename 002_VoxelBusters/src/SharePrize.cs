/*
 * Grants lives once for sharing a screenshot. Awake reads the amount from CurrencyAmounts and
 * shows it in prizeText. If the "livesGivenFromShare" save key is already 1, Awake hides the prize
 * images. ClickShare starts the share and registers for "share_complete". The callback then grants
 * the lives a single time, stores the key, unregisters and hides the images.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharePrize : MonoBehaviour
{
    private int giveLivesFromShare;
    private bool livesGivenFromShare = false;
    public GameObject[] sharePrizeImages;
    public Text prizeText;
    private LivesController livesController;

    private void Awake()
    {
        livesController = FindObjectOfType<LivesController>();
        giveLivesFromShare = CurrencyAmounts.livesFromSharing;
        if (prizeText != null) {
            prizeText.text = CurrencyAmounts.livesFromSharing.ToString();
        }
        if (SaveGame.instance.LoadKeyValueInt("livesGivenFromShare", 0) == 1) {
            this.livesGivenFromShare = true;
            ShowSharePrizeImages(false);
        }
    }

    public void ShareCompleteCallback()
    {
        // Ignores repeat completions within this instance.
        if (livesGivenFromShare) return;
        this.livesGivenFromShare = true;
        // Stored before the lives are added, so a later Awake sees the prize as claimed.
        SaveGame.instance.SetKeyValue("livesGivenFromShare", 1);
        EventDelegateCreator.instance.GetEventDelegate("share_complete").Unregister(ShareCompleteCallback);
        this.livesController.AddAmount(this.giveLivesFromShare, true);
        ShowSharePrizeImages(false);
    }

    private void ShowSharePrizeImages(bool doShow)
    {
        foreach (GameObject img in sharePrizeImages) {
            img.SetActive(doShow);
        }
    }

    public void ClickShare()
    {
        FindObjectOfType<ShareController>().ClickShareScreenshot();
        EventDelegateCreator.instance.GetEventDelegate("share_complete").Register(ShareCompleteCallback);
    }
}
