/*
 * A button that shows the lives reward for sharing a screenshot. On click it hides its own visuals
 * and starts the screenshot share through ShareController. It grants the reward when a
 * share_complete event arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareButton : MonoBehaviour
{
    private Button button;
    private Text  text;

    void Awake() {
        button = GetComponent<Button>();
        button.onClick.AddListener(ClickShare);

        text = GetComponentInChildren<Text>();
        text.text = CurrencyAmounts.shareCharacterScreenshot.ToString();
    }

    void ClickShare() {
        // burn evidence
        button.image.color = new Color(0, 0, 0, 0);

        RawImage[] raws = GetComponentsInChildren<RawImage>();
        foreach (RawImage raw in raws) {
            Destroy(raw);
        }

        Destroy(text);

        // Registered at its own (single) share, so another button's share does not pay this reward.
        button.onClick.RemoveListener(ClickShare);
        // This is registered before the share starts, so a completion raised during that call is
        // still caught.
        EventDelegateCreator.instance.GetEventDelegate("share_complete").Register(ShareCompleteCallback);
        FindObjectOfType<ShareController>().ClickShareScreenshot();
    }

    public void ShareCompleteCallback() {
        LivesController.instance.AddAmount(CurrencyAmounts.shareCharacterScreenshot);
        // Unregistering after the payout limits it to one reward per click.
        EventDelegateCreator.instance.GetEventDelegate("share_complete").Unregister(ShareCompleteCallback);
    }
}
