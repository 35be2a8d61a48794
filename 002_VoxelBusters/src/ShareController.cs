/*
 * Opens the native share sheet with the configured text and a screenshot attached, and dispatches
 * the share_complete event once the sheet reports back, whatever result it gives.
 */
using VoxelBusters.NativePlugins;
using UnityEngine;

public class ShareController : MonoBehaviour {
    public string shareText;
    
    private EventDelegate shareCompleteDelegate;

    void Awake() {
        shareCompleteDelegate = FindObjectOfType<EventDelegateCreator>().GetEventDelegate("share_complete");
    }
 
	public void ClickShareScreenshot() {
		ShareSheet screenshotShare = new ShareSheet ();
        screenshotShare.Text = shareText;
        screenshotShare.AttachScreenShot ();
        NPBinding.Sharing.ShowView (screenshotShare, SharingComplete);
    }

    public void SharingComplete(eShareResult result) {
        shareCompleteDelegate.DispatchEvent();
    }
}
