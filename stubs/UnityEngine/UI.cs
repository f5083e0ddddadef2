// Stand-in for Unity's UI, events, event systems and TextMeshPro packages: not Unity, only what the game's scripts use.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        private readonly List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        /// <summary>A listener as a scene or prefab file holds it (target and method name): Instantiate copies it to the clone's counterpart.</summary>
        public void AddPersistentListener(Object target, string method) { persistent.Add(new KeyValuePair<Object, string>(target, method)); }
        internal void CopyPersistentTo(UnityEvent copy, Func<Object, Object> map)
        {
            foreach (KeyValuePair<Object, string> p in persistent) copy.AddPersistentListener(map(p.Key), p.Value);
        }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke()
        {
            foreach (KeyValuePair<Object, string> p in persistent.ToArray())
            {
                if (p.Key == null) continue;
                try { p.Key.GetType().GetMethod(p.Value, Type.EmptyTypes).Invoke(p.Key, null); }
                catch (Exception e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (UnityAction a in listeners.ToArray())
            {
                if (a.Target is Object o && o == null) continue;
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public override void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                if (a.Target is Object o && o == null) continue;
                try { a(arg0); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }
    public class EventSystem : UIBehaviour { }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5 }
    /// <summary>Calls the entries' callbacks for the pointer events that reach its object.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();
        /// <summary>
        /// Only pointer down and up reach the entries in this stub, so entries for enter, exit,
        /// click or drag are never called. Unity's EventTrigger handles all of those.
        /// </summary>
        private void Raise(EventTriggerType id, BaseEventData data) { foreach (Entry e in new List<Entry>(triggers)) if (e.eventID == id) e.callback.Invoke(data); }
        public virtual void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }


    public class Canvas : Behaviour
    {
        /// <summary>
        /// Empty here. Unity's ForceUpdateCanvases brings the canvases' content up to date at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// A CanvasGroup with interactable turned off above the control is ignored here. In Unity
        /// such a group makes IsInteractable return false.
        /// </summary>
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>What a click on the button does (the player's click).</summary>
        public void Press() { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        private bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetIsOnWithoutNotify(bool value) { on = value; }
        public void Press() { if (IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        private float current;
        private float min;
        private float max = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public bool wholeNumbers { get; set; }
        public float minValue { get { return min; } set { min = value; Set(current, true); } }
        public float maxValue { get { return max; } set { max = value; Set(current, true); } }
        public float value { get { return current; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) { Set(input, false); }
        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, so no layout is computed. Unity recalculates the layout under the
        /// given root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    using UnityEngine.UI;


    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    [Serializable]
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        private string current = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public TMP_InputValidator inputValidator { get; set; }
        public Graphic placeholder { get; set; }
        public TMP_Text textComponent { get; set; }
        public string text
        {
            get { return current; }
            set
            {
                string v = value ?? "";
                if (v == current) return;
                current = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>What the user's typing does: the field is cleared, then each key goes through the validator.</summary>
        public void Type(string typed)
        {
            text = "";
            foreach (char ch in typed)
            {
                if (inputValidator != null)
                {
                    string t = current;
                    int pos = t.Length;
                    inputValidator.Validate(ref t, ref pos, ch);
                    text = t;
                }
                else text = current + ch;
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text;
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        private int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public Graphic placeholder { get; set; }
        public int value
        {
            get { return current; }
            set { Set(value, true); }
        }
        public void SetValueWithoutNotify(int input) { Set(input, false); }
        private void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, placeholder != null ? -1 : 0, options.Count - 1);
            if (v == current) return;
            current = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = current >= 0 && current < options.Count ? options[current].text : "";
        }
    }
}
