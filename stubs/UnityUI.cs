// Stand-in for Unity's UI, events and event system (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// the components the mod builds and the events it listens to. Nothing is drawn; controls hold their state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>Il2Cpp's UnityAction: converts from System.Action.</summary>
    public sealed class UnityAction
    {
        private readonly Action _action;

        private UnityAction(Action action) => _action = action;

        public static implicit operator UnityAction(Action action) => new(action);

        public void Invoke() => _action();
    }

    public sealed class UnityAction<T0>
    {
        private readonly Action<T0> _action;

        private UnityAction(Action<T0> action) => _action = action;

        public static implicit operator UnityAction<T0>(Action<T0> action) => new(action);

        public void Invoke(T0 arg) => _action(arg);
    }

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new();

        public void AddListener(UnityAction call) => _calls.Add(call);

        public void RemoveAllListeners() => _calls.Clear();

        public void Invoke() => _calls.ToList().ForEach(call => call.Invoke());
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new();

        public void AddListener(UnityAction<T0> call) => _calls.Add(call);

        public void RemoveAllListeners() => _calls.Clear();

        public void Invoke(T0 arg) => _calls.ToList().ForEach(call => call.Invoke(arg));
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        protected internal override void Awake() => current = this;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }

        public enum FillMethod { Radial360 }

        public enum Origin360 { Bottom, Right, Top, Left }

        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Math.Clamp(value, 0f, 1f);
        }
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }

        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; }
        public ColorBlock colors { get; set; }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// Nothing in this stub raises onClick on a pointer click or submit as Unity does, so a
        /// click happens only when code invokes the event.
        /// </summary>
        public UnityEvent onClick { get; private set; } = new();

        // A copied button starts with no listeners of its own.
        internal override Component CloneComponent()
        {
            var copy = (Button)base.CloneComponent();
            copy.onClick = new();
            return copy;
        }
    }

    /// <summary>
    /// This Toggle has no isOn state or onValueChanged event, unlike Unity's, which has both.
    /// </summary>
    public class Toggle : Selectable
    {
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber }

        private string _text = "";

        public UnityEvent<string> onValueChanged { get; } = new();
        /// <summary>
        /// This stub never raises onEndEdit, unlike Unity, which raises it when the user finishes
        /// editing, so the event fires only when code invokes it.
        /// </summary>
        public UnityEvent<string> onEndEdit { get; } = new();
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }

        /// <summary>The content type and character limit apply to every new text, and a change raises onValueChanged.</summary>
        public string text
        {
            get => _text;
            set
            {
                var accepted = value ?? "";
                if (contentType == ContentType.IntegerNumber)
                {
                    accepted = string.Concat(accepted.Where((c, i) => char.IsDigit(c) || (c == '-' && i == 0)));
                }
                if (characterLimit > 0 && accepted.Length > characterLimit)
                {
                    accepted = accepted.Substring(0, characterLimit);
                }
                if (accepted == _text) return;
                _text = accepted;
                if (textComponent != null) textComponent.text = accepted;
                onValueChanged.Invoke(accepted);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        private int _value;

        public Il2CppSystem.Collections.Generic.List<OptionData> options { get; } = new();
        public UnityEvent<int> onValueChanged { get; } = new();
        public Text captionText { get; set; }
        public Text itemText { get; set; }
        public RectTransform template { get; set; }

        /// <summary>Kept within the options; a change shows the chosen option and raises onValueChanged.</summary>
        public int value
        {
            get => _value;
            set
            {
                var chosen = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (chosen == _value || options.Count == 0) return;
                _value = chosen;
                RefreshShownValue();
                onValueChanged.Invoke(chosen);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = _value < options.Count ? options[_value].text : "";
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
    }
}
