/*
 * Scrolls a FreeParallax background against the character's horizontal motion. StartParallax
 * records the character's position and starts a per-frame coroutine; StopParallax halts it. The
 * same coroutine instance, created once in Awake, is started and stopped each time.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParallaxController))]
public class ParallaxController : MonoBehaviour
{
    public float speedMultiplier = 20f;

    private FreeParallax freeParallax;
    private LimbController limbController;

    private IEnumerator updateParallax;

    private Vector3 lastPosition;

    private void Awake()
    {
        freeParallax = FindObjectOfType<FreeParallax>();
        updateParallax = UpdateParallax();
    }

    public void StartParallax()
    {
        Debug.Log("Start updating parallax");
        limbController = FindObjectOfType<LimbController>();
        lastPosition = limbController.transform.position;
        StartCoroutine(updateParallax);
    }

    public void StopParallax()
    {
        Debug.Log("Stop updating parallax");
        StopCoroutine(updateParallax);
    }

    IEnumerator UpdateParallax()
    {
        while(true)
        {
            var currentPosition = limbController.transform.position;
            var deltaX = currentPosition.x - lastPosition.x;
            lastPosition = currentPosition;

            // For example, moving 0.1 right in a frame at multiplier 20 sets Speed to -2.
            freeParallax.Speed = -deltaX * speedMultiplier;

            yield return null;
        }
    }
}
