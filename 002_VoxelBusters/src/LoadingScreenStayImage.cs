/*
 * Holds a loading image on screen until its animation has played through, then hands off to
 * gameplay. It moves the image up one level in the hierarchy, starts the background fade-in and
 * hides the game screen by scaling it to zero. When the current limb controller reports its first
 * action, the game screen is restored and the image fades out and destroys itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingScreenStayImage : MonoBehaviour
{
    public Animation targetAnimation;

    public GameObject imageGameObject;

    public CanvasGroup backgroundCanvasGroup;

    bool enabledOnce = false;

    void OnEnable()
    {
        // This guard stops a later re-enable from starting the sequence a second time.
        if (enabledOnce)
            return;
        enabledOnce = true;

        StartCoroutine(WaitAnimation());
    }

    IEnumerator WaitAnimation()
    {
        // Waiting for playback to start first keeps an animation that has not begun from counting
        // as finished.
        while (!targetAnimation.isPlaying)
        {
            yield return null;
        }

        while (targetAnimation.isPlaying)
        {
            yield return null;
        }

        transform.SetParent(transform.parent.parent);

        StartCoroutine(FadeBackground());

        StartCoroutine(WaitFirstAction());

        GameScreenLogic gameScreenLogic = FindObjectOfType<GameScreenLogic>();
        gameScreenLogic.targetScreen.transform.localScale=Vector3.zero;

        while (!GameController.instance.IsGameStarted())
        {
            yield return null;
        }
    }

    IEnumerator FadeBackground()
    {
        yield return new WaitForSeconds(1.5f);

        float t=0;
        while (t<1)
        {
            t+=Time.deltaTime;
            backgroundCanvasGroup.alpha=Mathf.Lerp(0.0f,1f,t);
            yield return null;
        }

        backgroundCanvasGroup.alpha=1f;
    }

    IEnumerator WaitFirstAction()
    {
        while (LimbController.currentLimbController==null)
        {
            yield return null;
        }

        while (!LimbController.currentLimbController.firstActionDone)
        {
            yield return null;
        }

        GameScreenLogic gameScreenLogic = FindObjectOfType<GameScreenLogic>();
        gameScreenLogic.targetScreen.transform.localScale=Vector3.one;

        float t=0;
        CanvasGroup canvasGroup=GetComponent<CanvasGroup>();
        while (t<0.5f)
        {
            t+=Time.deltaTime;
            // Doubling t spreads the 0.5 s fade across the whole lerp. For example, t=0.25 gives
            // alpha 0.5.
            canvasGroup.alpha=Mathf.Lerp(1.0f,0,t*2);
            yield return null;
        }
        canvasGroup.alpha=0;
        Destroy(gameObject);
    }
}
