// Stand-in for the game's modified ScrollSnap (UnityEngine.UI.Extensions), plain: a paged scroller over the children
// of its content (its own children when no content is set); ChangePage glides toward the page at lerpSpeed,
// ChangePageImmediate jumps; the current page is the page nearest the scroll position. Nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public Transform content;
        public float lerpSpeed = 7.5f;

        float position;   // in pages
        int target;

        public int pages => (content != null ? content : transform).childCount;

        public int CurrentPage() { return Mathf.Clamp(Mathf.RoundToInt(position), 0, Mathf.Max(pages - 1, 0)); }

        public void ChangePage(int page) { target = Mathf.Clamp(page, 0, Mathf.Max(pages - 1, 0)); }

        public void ChangePageImmediate(int page) { ChangePage(page); position = target; }

        void Update()
        {
            position = Mathf.Lerp(position, target, lerpSpeed * Time.deltaTime);
            if (Mathf.Abs(position - target) < 0.01f) position = target;
        }
    }
}
