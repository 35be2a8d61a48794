// Stand-in for the Unity engine's UnityEngine.UI (plain: the UI components keep their state; a click on a button runs
// its onClick listeners, a toggle flips and tells its group and listeners; nothing is drawn or laid out).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget = true;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;

        /// <summary>Width the text needs on one line, estimated at half the font size per character of its longest line.</summary>
        public float preferredWidth { get { return m_Text.Split('\n').Max(l => l.Length) * fontSize * 0.5f; } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float m_FillAmount = 1f;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic { }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock {
                    normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f, fadeDuration = 0.1f };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        [SerializeField] Graphic m_TargetGraphic;
        /// <summary>The graphic this control tints; the engine takes the one on the same object when none is set.</summary>
        public Graphic targetGraphic
        {
            get { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        /// <summary>Interactable, and no CanvasGroup above it (up to one that ignores its parents) forbids interaction.</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public ToggleGroup group { get { return m_Group; } set { m_Group = value; if (m_IsOn && value != null) value.NotifyToggleOn(this); } }

        /// <summary>Setting a new value tells the group (a toggle turning on turns the others off; the last one on cannot
        /// turn off unless the group allows it) and raises onValueChanged.</summary>
        public bool isOn { get { return m_IsOn; } set { Set(value); } }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            if (!value && m_Group != null && !m_Group.allowSwitchOff && IsActive() && !m_Group.ActiveToggles().Any(t => t != this)) return;
            m_IsOn = value;
            if (value && m_Group != null && IsActive()) m_Group.NotifyToggleOn(this);
            onValueChanged.Invoke(value);
        }

        internal void SwitchOff() { if (!m_IsOn) return; m_IsOn = false; onValueChanged.Invoke(false); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    /// <summary>Its toggles are the active, enabled toggles whose group is this one.</summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        IEnumerable<Toggle> Toggles() { return FindObjectsOfType<Toggle>().Where(t => t.group == this && t.IsActive()); }

        public IEnumerable<Toggle> ActiveToggles() { return Toggles().Where(t => t.isOn).ToList(); }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Toggles().ToList()) if (t != toggle) t.SwitchOff();
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField] string m_Text = "";

        /// <summary>Setting a different text raises onValueChanged; the host ends an edit with onEndEdit.Invoke(text).</summary>
        public string text
        {
            get { return m_Text; }
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing; }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
    }

    public class ContentSizeFitter : UIBehaviour { }
}
