// Engine stand-in (UnityEngine.UI, EventSystems, Events, TMPro): UI elements that hold their state and fire their events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    public class Selectable : UIBehaviour { public bool interactable { get; set; } }
    public class Graphic : UIBehaviour { public virtual Color color { get; set; } }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { }
    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
        public ToggleEvent onValueChanged { get; set; }
        public class ToggleEvent : UnityEvent<bool> { }
    }
    public class Slider : Selectable
    {
        public float value { get; set; }
        public float maxValue { get; set; }
    }
    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; }
        public class ButtonClickedEvent : UnityEvent { }
    }
    public class Scrollbar : Selectable { public float value { get; set; } }
    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }
    public class VertexHelper
    {
        public int currentVertCount => 0;
        public void PopulateUIVertex(ref UIVertex vertex, int i) { }
        public void SetUIVertex(UIVertex vertex, int i) { }
    }
    public abstract class BaseMeshEffect : UIBehaviour { public abstract void ModifyMesh(VertexHelper vh); }
}
namespace UnityEngine
{
    public struct UIVertex { public Vector3 position; }
}
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : UnityEngine.MonoBehaviour { }
    public class EventSystem : UIBehaviour { public static EventSystem current { get; set; } public void SetSelectedGameObject(GameObject selected) { } }
    public class PointerEventData
    {
        public InputButton button { get; set; }
        public enum InputButton { Left, Right }
    }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public class UnityEvent { public void AddListener(UnityAction call) { } public void RemoveAllListeners() { } }
    public class UnityEvent<T0> { public void AddListener(UnityAction<T0> call) { } }
}
namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public virtual string text { get; set; }
        public void SetText(string sourceText) { }
        public float fontSize { get; set; }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; }
        public UnityEngine.UI.Graphic placeholder { get; set; }
        public bool isFocused => false;
        public UnityEngine.Color caretColor { get; set; }
        public void ActivateInputField() { }
    }
    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public int value { get; set; }
        public List<OptionData> options { get; set; }
        public void ClearOptions() { }
        public class OptionData { public string text { get; set; } }
    }
}
