/*
 * Shows the on or off icon matching soundController.soundsOn, choosing it each time the button is
 * enabled and whenever the "sounds_toggle" delegate fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundsButton : UIButton
{
    public Sprite soundsOnIcon;
    public Sprite soundsOffIcon;

    protected override void Awake()
    {
        FindObjectOfType<EventDelegateCreator>().GetEventDelegate("sounds_toggle").Register(ToggleCallback);
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        DetermineIcon();
    }

    private void DetermineIcon()
    {
        if (soundController.soundsOn) {
            SetIcon(soundsOnIcon);
        } else {
            SetIcon(soundsOffIcon);
        }
    }

    public void ToggleCallback()
    {
        DetermineIcon();
    }
}
