/*
 * Each frame, lowers the shared static offset's x steadily and swings its y sinusoidally.
 */
using UnityEngine;

public class TextureOffset : MonoBehaviour
{
    public static Vector2 offset;
    public Vector2 velocity = new Vector2(.1f, .2f);

    private void Update()
    {
        offset.x -= Time.deltaTime * velocity.x;
        // Y is set, not accumulated, so with velocity.y 0.2 it stays within ±0.2.
        offset.y = Mathf.Sin (Time.time) * velocity.y;
    }
}
