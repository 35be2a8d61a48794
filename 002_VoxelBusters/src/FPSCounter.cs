/*
 * Shows frames per second in a Text on the same GameObject, refreshed every refreshInterval
 * seconds. currentFps is still updated when there is no Text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour {

    // Current frame per second
    public int currentFps;

    // How fast to refresh the frame per second values
    public float refreshInterval = 0.5f;

    private Text fpsText;

    private void Awake()
    {
        fpsText = GetComponent<Text>();

        StartCoroutine(UpdateFPSText());
    }

    private IEnumerator UpdateFPSText()
    {
        while (true)
        {
            // This is a single-frame sample, not an average: a deltaTime of 0.02 seconds gives 50.
            currentFps = (int)(1f / Time.deltaTime);
            if (fpsText != null)
            {
                fpsText.text = currentFps.ToString();
            }
            yield return new WaitForSeconds(refreshInterval);
        }
    }
}
