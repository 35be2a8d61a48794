/*
 * Keeps one selection shared by all SyranexTopic objects and marks it by scale.
 */
using UnityEngine;

public class SyranexTopic : MonoBehaviour
{

    public string Name { get; set; }

    public static SyranexTopic selectedSubTopic;

    /// <summary>
    /// Restores the previous selection to normal size before enlarging the new one by 10%;
    /// selecting the same topic again leaves it enlarged.
    /// </summary>
    public static void SelectSubTopic(SyranexTopic syranexTopic)
    {
        if (selectedSubTopic != null)
        {
            selectedSubTopic.HideSelection();
        }

        selectedSubTopic = syranexTopic;
        selectedSubTopic.DisplaySelection();
    }

    private void DisplaySelection()
    {
        transform.localScale = Vector3.one * 1.1f;
    }

    private void HideSelection()
    {
        transform.localScale = Vector3.one;
    }
}
