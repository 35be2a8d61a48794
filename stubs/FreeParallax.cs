// Stand-in for the FreeParallax scrolling-background component, plain: it keeps the scroll speed it is given and
// advances its scroll offset by it each frame; nothing is drawn.
using UnityEngine;

public class FreeParallax : MonoBehaviour
{
    /// <summary>Scroll speed, units per second (positive scrolls right).</summary>
    public float Speed;
    /// <summary>How far the layers have scrolled.</summary>
    public float offset;

    void Update() { offset += Speed * Time.deltaTime; }
}
