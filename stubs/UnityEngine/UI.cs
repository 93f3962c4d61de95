// Stand-in for the engine's UI API (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI,
// UnityEngine.Assertions, and RectTransform/Canvas in UnityEngine): events that really call their
// listeners, widgets that keep their state and fire their events as the engine's do, and an event
// system that exists without a scene object and whose raycasts find nothing (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_calls = new List<Delegate>();
        public void RemoveAllListeners() { m_calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_calls.Add(call); }
        public void Invoke() { foreach (UnityAction a in m_calls.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in m_calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.Assertions
{
    // The game imports the namespace; it asserts nothing through it.
    public static class Assert { }
}

namespace UnityEngine
{
    // Draws a UI graphic; nothing is drawn, so the alpha it is given is dropped.
    public class CanvasRenderer
    {
        public void SetAlpha(float alpha) { }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        internal void CopyFrom(RectTransform o) { anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; sizeDelta = o.sizeDelta; }

        Rect ParentRect { get { return m_parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0); } }

        public Rect rect {
            get {
                Rect pr = ParentRect;
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * pr.width, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * pr.height;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorRef {
            get {
                Rect pr = ParentRect;
                return new Vector2(pr.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * pr.width,
                                   pr.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * pr.height);
            }
        }

        public Vector2 anchoredPosition {
            get { return (Vector2)m_pos - AnchorRef; }
            set { Vector2 p = AnchorRef + value; m_pos = new Vector3(p.x, p.y, m_pos.z); }
        }

        public Vector2 offsetMin {
            get { Vector2 a = anchoredPosition; return new Vector2(a.x - sizeDelta.x * pivot.x, a.y - sizeDelta.y * pivot.y); }
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = new Vector2(value.x + sizeDelta.x * pivot.x, value.y + sizeDelta.y * pivot.y); }
        }

        public Vector2 offsetMax {
            get { Vector2 a = anchoredPosition; return new Vector2(a.x + sizeDelta.x * (1 - pivot.x), a.y + sizeDelta.y * (1 - pivot.y)); }
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            Rect pr = ParentRect;
            if (axis == Axis.Horizontal) sizeDelta.x = size - (anchorMax.x - anchorMin.x) * pr.width;
            else sizeDelta.y = size - (anchorMax.y - anchorMin.y) * pr.height;
        }
    }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    // A root canvas covers the screen, with world units equal to screen pixels, as an overlay canvas does.
    public sealed class Canvas : Behaviour
    {
        public bool pixelPerfect;

        internal override void OnAdded() {
            if (!(transform is RectTransform)) Scene.MakeRect(gameObject);
            var rt = (RectTransform)transform;
            if (rt.parent != null) return;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here; the engine's BaseEventData keeps it and
        /// reads the current input module and selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;

        // Exists without a scene object; nothing is drawn, so the pointer is over no UI.
        public static EventSystem current { get { return s_current ?? (s_current = new EventSystem()); } }

        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
        /// <summary>
        /// The list is left exactly as passed, not even cleared; the engine's RaycastAll clears it
        /// first and then fills it with every hit, sorted.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data) {
            foreach (var e in triggers.ToArray()) if (e.eventID == id && e.callback != null) e.callback.Invoke(data);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        float m_scale = 1f;

        // Scales the canvas as the engine does: the canvas covers the screen in larger units.
        public float scaleFactor {
            get { return m_scale; }
            set {
                m_scale = value;
                if (transform is RectTransform rt && rt.parent == null) {
                    rt.sizeDelta = new Vector2(Screen.width / value, Screen.height / value);
                    rt.localScale = new Vector3(value, value, value);
                }
            }
        }
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public CanvasRenderer canvasRenderer { get; } = new CanvasRenderer();

        // Nothing is drawn: the faded-to alpha goes to the renderer, the colour is left as it is.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };
    }

    // The host, standing for the event system, fires onClick when it clicks a button.
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        [SerializeField] float m_Value;

        public float value {
            get { return m_Value; }
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public MovementType movementType = MovementType.Elastic;
        public float verticalNormalizedPosition;
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] string m_Text = "";
        bool m_focused;

        public string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public bool isFocused { get { return m_focused; } }

        /// <summary>
        /// Focus is taken at once here, so isFocused is true right after the call; the engine's
        /// InputField only takes focus on its next update.
        /// </summary>
        public void ActivateInputField() { if (isActiveAndEnabled && interactable) m_focused = true; }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] int m_Value;

        public int value {
            get { return m_Value; }
            // With no options the clamp range is 0 to -1, so a positive value becomes -1 and a
            // negative one 0, and the event still fires on a change; the engine's Dropdown leaves
            // the value alone when there are no options.
            set { int v = Mathf.Clamp(value, 0, options.Count - 1); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }

        public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); }

        // Nothing opens the list in the stand-in, so there is none to close.
        public void Hide() { }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing;

        // The children's stacked height, as the layout would place them.
        public float preferredHeight {
            // This sums the current rect heights of the active children, with spacing but no
            // padding; the engine's value uses the children's preferred heights plus padding and
            // is set when the layout is calculated.
            get {
                float h = 0; int n = 0;
                foreach (Transform c in transform)
                    if (c.gameObject.activeSelf && c is RectTransform rt) { h += rt.rect.height; n++; }
                return h + Math.Max(0, n - 1) * spacing;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
    }

    public static class LayoutRebuilder
    {
        // Layout is computed on demand by the stand-in, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
