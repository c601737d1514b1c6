// Stand-in for the game engine's UI, events and pointer events; nothing is drawn, the components hold their values and fire their events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners can only be added here, while Unity also has RemoveListener and
    /// RemoveAllListeners.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
    }

    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public Font font;
        public string text = "";
        public int fontSize;
        public TextAnchor alignment;
    }

    public class Selectable : UIBehaviour { }

    /// <summary>
    /// This Button does not implement IPointerClickHandler, so onClick fires only when something
    /// invokes it. Unity's Button invokes it on a left click.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool on;

        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        public Graphic placeholder;
        [SerializeField] private string current = "";

        // Stand-in only: the field the host types into.
        public static InputField focused;
        public bool isFocused => focused == this;
        public void ActivateInputField() => focused = this;

        public string text
        {
            get => current;
            set
            {
                bool changed = current != value;
                current = value;
                if (textComponent) textComponent.text = value;
                if (changed) onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true;
        public float scrollSensitivity = 1f;
    }

    public class RectMask2D : UIBehaviour { }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize, spacing;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
    }

    public class GraphicRaycaster : UIBehaviour { }
}
