// Stand-in for UnityEngine.UI and the canvas types (Unity can't be had here): nothing is drawn; the
// components keep their values, and Selectable/Button/Slider follow Unity's rules for state, clicks and values.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get => _interactable; set => _interactable = value; }
    }

    // Holds the tint a Graphic is drawn with (set by CrossFadeColor).
    public class CanvasRenderer : Component
    {
        [SerializeField] private Color _color = Color.white;

        public Color GetColor() => _color;
        public void SetColor(Color color) => _color = color;
    }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        // No layout is computed here.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color { get => _color; set => _color = value; }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Applied at once (no tween runs here); useAlpha false keeps the current alpha.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha)
            {
                targetColor.a = canvasRenderer.GetColor().a;
            }
            canvasRenderer.SetColor(targetColor);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";

        public virtual string text { get => _text; set => _text = value; }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool _interactable = true;
        [SerializeField] private Transition _transition = Transition.ColorTint;
        [SerializeField] private ColorBlock _colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic _targetGraphic;
        private bool _isPointerDown;

        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable != value)
                {
                    _interactable = value;
                    DoStateTransition(currentSelectionState, false);
                }
            }
        }

        public ColorBlock colors { get => _colors; set => _colors = value; }
        public Graphic targetGraphic { get => _targetGraphic; set => _targetGraphic = value; }

        /// <summary>
        /// Unlike Unity, which also gives Highlighted while the pointer is over the object and
        /// Selected while the EventSystem has it selected, this only ever gives Disabled, Pressed
        /// or Normal.
        /// </summary>
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : _isPointerDown ? SelectionState.Pressed : SelectionState.Normal;

        // Interactable when this and every CanvasGroup above it allow it.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            // Unity stops this walk at a CanvasGroup with ignoreParentGroups set; this stub has no
            // such flag, so every enabled group up to the root counts.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            _isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            _isPointerDown = false;
            // Unity tints plain white here rather than normalColor times colorMultiplier.
            DoStateTransition(SelectionState.Normal, true);
        }

        /// <summary>
        /// Unity returns early for any button but the left one; this stub takes every button.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            _isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            _isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only ColorTint acts here, and, unlike Unity, even on an object inactive in the
            // hierarchy.
            if (_transition != Transition.ColorTint || _targetGraphic == null)
            {
                return;
            }
            Color tint = state switch
            {
                SelectionState.Highlighted => _colors.highlightedColor,
                SelectionState.Pressed => _colors.pressedColor,
                SelectionState.Selected => _colors.selectedColor,
                SelectionState.Disabled => _colors.disabledColor,
                _ => _colors.normalColor
            };
            _targetGraphic.CrossFadeColor(tint * _colors.colorMultiplier, instant ? 0f : _colors.fadeDuration, true, true);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with pointer down, the event's button is not checked here, while Unity only
            // clicks on the left button.
            if (IsActive() && IsInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Unlike Unity's Slider, pointer and drag input never move the value; only the setters and
    /// SetValueWithoutNotify do.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        // As in Unity, changing the range or wholeNumbers re-clamps the value and may notify.
        public float minValue { get => _minValue; set { _minValue = value; Set(_value, true); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value, true); } }
        public bool wholeNumbers { get => _wholeNumbers; set { _wholeNumbers = value; Set(_value, true); } }
        public virtual float value { get => _wholeNumbers ? Mathf.Round(_value) : _value; set => Set(value, true); }
        public SliderEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (_value == newValue)
            {
                return;
            }
            _value = newValue;
            if (sendCallback)
            {
                _onValueChanged.Invoke(newValue);
            }
        }
    }
}
