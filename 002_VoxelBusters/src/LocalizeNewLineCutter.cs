/*
 * One frame after each enable, every space in this object's Text becomes a line break, so each
 * word lands on its own line.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LocalizeNewLineCutter : MonoBehaviour
{
    private Text targetText;

    void OnEnable()
    {
        if (targetText==null)
            targetText=GetComponent<Text>();

        StartCoroutine(WaitFrame());		
    }

    IEnumerator WaitFrame()
    {
        yield return null;
        targetText.text = targetText.text.Replace(" ","\n");
    }
}
