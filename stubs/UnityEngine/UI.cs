// Engine stand-in (UnityEngine.UI, EventSystems, Events, TMPro): UI elements that hold their state and fire their events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public bool IsInteractable() => interactable;
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
    public class Graphic : UIBehaviour { public virtual Color color { get; set; } = Color.white; }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { }
    public class Toggle : Selectable, IPointerClickHandler
    {
        bool m_IsOn;
        ToggleGroup m_Group;
        // In an active group one toggle at most is on, and without allowSwitchOff the last one stays on.
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.IsActive() && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.toggles.Remove(this);
                m_Group = value;
                m_Group?.toggles.Add(this);
            }
        }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public class ToggleEvent : UnityEvent<bool> { }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public bool AnyTogglesOn() => toggles.Exists(t => t.isOn);
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in toggles.ToArray())
                if (other != toggle) other.isOn = false;
        }
    }
    public class Slider : Selectable
    {
        float m_Value, m_MinValue, m_MaxValue = 1f;
        public float value { get => m_Value; set => Set(value, true); }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public class SliderEvent : UnityEvent<float> { }
        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }
    public class Button : Selectable, IPointerClickHandler
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public class ButtonClickedEvent : UnityEvent { }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }
    public class Scrollbar : Selectable
    {
        float m_Value;
        /// <summary>
        /// This Scrollbar only stores the value clamped to 0..1. Unity's Scrollbar also has an
        /// onValueChanged event that fires on a change, and that event does not exist here.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Here the positions are plain stored values. Unlike Unity's ScrollRect, setting them
        /// moves no content, and reading them returns what was last set rather than a value
        /// computed from the content and viewport.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get => normalizedPosition.x; set => normalizedPosition = new Vector2(value, normalizedPosition.y); }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }
    }
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        public int currentVertCount => verts.Count;
        public void AddVert(UIVertex v) => verts.Add(v);
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;
    }
    public abstract class BaseMeshEffect : UIBehaviour { public abstract void ModifyMesh(VertexHelper vh); }
}
namespace UnityEngine
{
    public struct UIVertex { public Vector3 position; }
}
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual bool IsActive() => enabled && gameObject != null && gameObject.activeInHierarchy;
    }
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        // The focused input field is the selected object; leaving it ends its edit, as in Unity.
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject old = currentSelectedGameObject;
            if (old == selected) return;
            currentSelectedGameObject = selected;
            TMPro.TMP_InputField field = old != null ? old.GetComponent<TMPro.TMP_InputField>() : null;
            if (field != null)
            {
                field.onEndEdit.Invoke(field.text);
                field.onDeselect.Invoke(field.text);
            }
            field = selected != null ? selected.GetComponent<TMPro.TMP_InputField>() : null;
            if (field != null) field.onSelect.Invoke(field.text);
        }
        void OnEnable() { if (current == null) current = this; }
        /// <summary>
        /// Disabling the current system leaves current null in this stub, whereas Unity's
        /// EventSystem hands current to another enabled system when one remains.
        /// </summary>
        void OnDisable() { if (current == this) current = null; }
    }
    public class PointerEventData
    {
        public InputButton button { get; set; }
        public enum InputButton { Left, Right, Middle }
    }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    // Listeners run in the order they were added; a listener added or removed during Invoke takes effect next time.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> calls;
        List<UnityAction> Calls => calls ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void RemoveListener(UnityAction call) => Calls.RemoveAll(c => c == call);
        public void RemoveAllListeners() => Calls.Clear();
        public void Invoke() { foreach (UnityAction c in Calls.ToArray()) c(); }
    }
    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> calls;
        List<UnityAction<T0>> Calls => calls ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Calls.RemoveAll(c => c == call);
        public void RemoveAllListeners() => Calls.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls.ToArray()) c(arg0); }
    }
}
namespace TMPro
{
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public void SetText(string sourceText) => text = sourceText;
        public float fontSize { get; set; } = 36f;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : UnityEngine.UI.Selectable, IPointerClickHandler
    {
        string m_Text = "";
        // Setting the text fires onValueChanged when it changes, as typing does.
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetTextWithoutNotify(string input) => m_Text = input ?? "";
        public TMP_Text textComponent { get; set; }
        public UnityEngine.UI.Graphic placeholder { get; set; }
        public UnityEngine.Color caretColor { get; set; } = UnityEngine.Color.white;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public class SelectionEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        /// <summary>
        /// Focus here is simply being the selected object, so it starts at once on Select. Unity's
        /// TMP_InputField instead becomes focused on its next update after activation.
        /// </summary>
        public bool isFocused => IsActive() && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) Select();
        }
        // A click into the field focuses it.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }
        public void DeactivateInputField()
        {
            if (isFocused) EventSystem.current.SetSelectedGameObject(null);
        }
    }
    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        int m_Value;
        List<OptionData> m_Options = new List<OptionData>();
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = UnityEngine.Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public TMP_Text captionText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public class DropdownEvent : UnityEvent<int> { }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        void Start() => RefreshShownValue();
        public void AddOptions(List<string> options)
        {
            foreach (string o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
    }
}
