// Stand-in for the Unity engine's UnityEngine.EventSystems (plain: pointer events are delivered to the handler
// interfaces of a target's components; the raycast finds the UI graphics under a screen point).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        protected EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public Vector2 position, pressPosition, delta;
        public InputButton button = InputButton.Left;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, e) => h.OnPointerEnter((PointerEventData)e); } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, e) => h.OnPointerExit((PointerEventData)e); } }
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, e) => h.OnPointerDown((PointerEventData)e); } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, e) => h.OnPointerUp((PointerEventData)e); } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, e) => h.OnPointerClick((PointerEventData)e); } }

        /// <summary>Calls the handler on every component of the target that implements it (behaviours only while active
        /// and enabled); true when one did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToList();
            // Each handler is called bare here, so an exception stops the remaining handlers and
            // reaches the caller, whereas Unity catches and logs each exception and goes on to the
            // next handler.
            foreach (Component c in handlers) functor((T)(object)c, eventData);
            return handlers.Count > 0;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        /// <summary>The last event system enabled (or, before any was, the one in the scene).</summary>
        public static EventSystem current
        {
            get { if (s_Current == null) s_Current = FindObjectOfType<EventSystem>(); return s_Current; }
            set { s_Current = value; }
        }

        void OnEnable() { s_Current = this; }

        /// <summary>Every active graphic that takes raycasts, is not under a CanvasGroup blocking them, and whose rect
        /// holds the pointer, the one drawn on top (later in the hierarchy) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // This stub scans every Graphic in the scene, needs no Canvas or GraphicRaycaster, and
            // compares world corners straight against the screen point. Unity hits only through
            // the raycasters of canvases and sorts by their depth and sorting order, not by
            // hierarchy path alone.
            var hits = FindObjectsOfType<Graphic>().Where(g => g.IsActive() && g.raycastTarget && BlocksRaycasts(g.transform)
                && Contains(g.transform as RectTransform, eventData.position)).ToList();
            var roots = Engine.SceneObjects().Where(g => g.transform.parent == null).Select(g => g.transform).ToList();
            hits.Sort((a, b) => -CompareDrawOrder(Path(a.transform, roots), Path(b.transform, roots)));
            foreach (Graphic g in hits)
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position });
        }

        static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        static bool Contains(RectTransform rt, Vector2 p)
        {
            if (rt == null) return false;
            Vector3[] c = new Vector3[4];
            rt.GetWorldCorners(c);
            return p.x >= c[0].x && p.x <= c[2].x && p.y >= c[0].y && p.y <= c[2].y;
        }

        // Draw order: roots in scene order, then an object after its parent and after its earlier siblings.
        static int CompareDrawOrder(List<int> pa, List<int> pb)
        {
            for (int i = 0; i < pa.Count && i < pb.Count; i++) if (pa[i] != pb[i]) return pa[i].CompareTo(pb[i]);
            return pa.Count.CompareTo(pb.Count);
        }

        static List<int> Path(Transform t, List<Transform> roots)
        {
            var path = new List<int>();
            for (; t.parent != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            path.Insert(0, roots.IndexOf(t));
            return path;
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule { }
}
