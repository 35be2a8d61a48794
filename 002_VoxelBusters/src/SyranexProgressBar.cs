/*
 * Shows a count as a row of images: SetProgressBar shows them all, filling the first ones;
 * HideProgressBar hides all.
 */
using UnityEngine;
using UnityEngine.UI;

public class SyranexProgressBar : MonoBehaviour
{
    public Sprite ImageBlank;
    public Sprite ImageFilled;
    public Image[] Bars;

    public void SetProgressBar(int progress)
    {
        for (int i = 0; i < Bars.Length; i++)
        {
            Bars[i].gameObject.SetActive(true);
            // With 5 bars and progress 3, bars 0-2 are filled and 3-4 blank.
            if (i < progress)
            {
                Bars[i].sprite = ImageFilled;
            }
            else
            {
                Bars[i].sprite = ImageBlank;
            }
        }
    }

    public void HideProgressBar()
    {
        for (int i = 0; i < Bars.Length; i++)
        {
            Bars[i].gameObject.SetActive(false);
        }
    }
}
