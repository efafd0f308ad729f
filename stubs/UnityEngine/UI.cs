// Stand-in for Unity's UI (uGUI, TextMeshPro, EventSystems, CanvasGroup, RectTransform), written for this project: plain holders and the host's UI commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// This ignores anchors and pivot and maps straight onto localPosition's x and y, keeping
        /// z. Unity measures anchoredPosition from the anchor reference point, so the two differ
        /// whenever the anchors are not centred on the parent.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static partial class Host
    {
        /// <summary>The user clicks a Button (the nth active one of that name): only where it is active, enabled, interactable and not under a blocking CanvasGroup.</summary>
        public static bool Click(string name, int nth = 1)
        {
            Button button = Reachable<Button>(name, true, nth);
            if (button == null)
            {
                return false;
            }
            button.onClick.Invoke();
            return true;
        }

        public static bool SetSlider(string name, float value)
        {
            Slider slider = Reachable<Slider>(name, true);
            if (slider == null)
            {
                return false;
            }
            slider.value = value;
            return true;
        }

        public static bool SetToggle(string name, bool on)
        {
            Toggle toggle = Reachable<Toggle>(name, true);
            if (toggle == null)
            {
                return false;
            }
            toggle.isOn = on;
            return true;
        }

        public static bool SetDropdown(string name, int index)
        {
            TMP_Dropdown dropdown = Reachable<TMP_Dropdown>(name, true);
            if (dropdown == null)
            {
                return false;
            }
            dropdown.value = index;
            return true;
        }

        /// <summary>Runs the object's EventTrigger entries of that type (down, up, enter, exit).</summary>
        public static bool Pointer(string type, string name)
        {
            EventTriggerType id;
            switch (type)
            {
                case "down": id = EventTriggerType.PointerDown; break;
                case "up": id = EventTriggerType.PointerUp; break;
                case "enter": id = EventTriggerType.PointerEnter; break;
                case "exit": id = EventTriggerType.PointerExit; break;
                default: throw new ArgumentException($"pointer down/up/enter/exit, not '{type}'");
            }
            EventTrigger trigger = Reachable<EventTrigger>(name, false);
            if (trigger == null)
            {
                return false;
            }
            foreach (EventTrigger.Entry entry in trigger.triggers.Where(e => e.eventID == id).ToList())
            {
                entry.callback.Invoke(new BaseEventData());
            }
            return true;
        }

        /// <summary>What the screen shows: each active UI element in hierarchy order, indented by depth.</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                var line = new StringBuilder();
                foreach (Component c in go.components)
                {
                    string shown = Show(c);
                    line.Append(shown.Length > 0 && c is Behaviour b && !b.enabled ? $" [{Kind(c)}] off" : shown);
                }
                float alpha = EffectiveAlpha(go);
                if (line.Length == 0 || alpha <= 0f)
                {
                    continue;
                }
                int depth = 0;
                for (Transform t = go.transform.parent; t != null; t = t.parent)
                {
                    depth++;
                }
                lines.Add(new string(' ', 2 * depth) + go.name + line + (alpha < 1f ? " alpha " + Num(alpha) : ""));
            }
            return lines.Count == 0 ? "(no UI on screen)" : string.Join("\n", lines);
        }

        static partial void UiCommand(string verb, string rest, ref bool handled)
        {
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string name = string.Join(" ", words.Take(words.Length - 1));
            string last = words.LastOrDefault() ?? "";
            switch (verb)
            {
                case "click" when words.Length > 1 && int.TryParse(last, NumberStyles.Integer, CultureInfo.InvariantCulture, out int nth):
                    Click(name, nth);
                    break;
                case "click" when rest.Length > 0:
                    Click(rest);
                    break;
                case "slider" when words.Length > 1 && float.TryParse(last, NumberStyles.Float, CultureInfo.InvariantCulture, out float number):
                    SetSlider(name, number);
                    break;
                case "toggle" when words.Length > 1 && (last == "on" || last == "off"):
                    SetToggle(name, last == "on");
                    break;
                case "dropdown" when words.Length > 1 && int.TryParse(last, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index):
                    SetDropdown(name, index);
                    break;
                case "pointer" when words.Length > 1 && new[] { "down", "up", "enter", "exit" }.Contains(words[0]):
                    Pointer(words[0], string.Join(" ", words.Skip(1)));
                    break;
                case "screen":
                    Console.WriteLine(Screen());
                    break;
                case "click":
                case "slider":
                case "toggle":
                case "dropdown":
                case "pointer":
                    Console.WriteLine("usage: click NAME [N] | slider NAME VALUE | toggle NAME on/off | dropdown NAME INDEX | pointer down/up/enter/exit NAME | screen");
                    break;
                default:
                    return;
            }
            handled = true;
        }

        /// <summary>The named object's component of type T if the user can reach it, else null after printing why not.</summary>
        private static T Reachable<T>(string name, bool needsInteractable, int nth = 1) where T : Behaviour
        {
            GameObject go = nth == 1 ? Find(name) : Engine.LiveObjects().Where(g => g.name == name).ElementAtOrDefault(nth - 1);
            T component = go?.GetComponent<T>();
            string why = go == null ? "not found"
                : component == null ? $"no {typeof(T).Name}"
                : !go.activeInHierarchy ? "inactive"
                : !component.enabled ? $"{typeof(T).Name} disabled"
                : needsInteractable && component is Selectable s && !s.interactable ? "not interactable"
                : Blocker(go, needsInteractable);
            if (why == null)
            {
                return component;
            }
            Console.WriteLine($"{name}: not {(needsInteractable ? "clickable" : "reachable")} ({why})");
            return null;
        }

        private static string Blocker(GameObject go, bool needsInteractable)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>().Where(g => g.enabled))
                {
                    if (needsInteractable && !group.interactable)
                    {
                        return $"CanvasGroup on {t.name}: interactable false";
                    }
                    if (!group.blocksRaycasts)
                    {
                        return $"CanvasGroup on {t.name}: blocksRaycasts false";
                    }
                }
            }
            return null;
        }

        private static float EffectiveAlpha(GameObject go)
        {
            float alpha = 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>().Where(g => g.enabled))
                {
                    alpha *= group.alpha;
                }
            }
            return alpha;
        }

        private static string Kind(Component c) => c is TMP_Text ? "Text" : c is TMP_Dropdown ? "Dropdown" : c.GetType().Name;

        private static string Show(Component c)
        {
            switch (c)
            {
                case TMP_Text text:
                    return $" \"{(text.text ?? "").Replace("\r", "").Replace("\n", "\\n")}\" color {Rgba(text.color)}";
                case Image image:
                    return $" [Image] fill {Num(image.fillAmount)} color {Rgba(image.color)}" + (image.sprite != null ? " sprite " + image.sprite.name : "");
                case Button button:
                    return " [Button]" + (button.interactable ? "" : " not interactable");
                case Slider slider:
                    return $" [Slider] value {Num(slider.value)}" + (slider.interactable ? "" : " not interactable");
                case Toggle toggle:
                    return " [Toggle] " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? "" : " not interactable");
                case TMP_Dropdown dropdown:
                    return $" [Dropdown] value {dropdown.value} \"{dropdown.shownText}\"" + (dropdown.interactable ? "" : " not interactable");
                case CanvasGroup group:
                    return " [CanvasGroup]" + (group.interactable ? "" : " not interactable") + (group.blocksRaycasts ? "" : " no raycasts");
                default:
                    return "";
            }
        }

        private static string Num(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        private static string Rgba(Color c) => $"{Num(c.r)},{Num(c.g)},{Num(c.b)},{Num(c.a)}";
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _value;
        private float _minValue;
        private float _maxValue = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public float value
        {
            get => _value;
            set => Set(value);
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, _minValue, _maxValue);
            if (clamped == _value)
            {
                return;
            }
            _value = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private readonly List<string> _options = new List<string>();
        private int _value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>The shown option's text (what Unity's captionText shows), updated by RefreshShownValue.</summary>
        internal string shownText { get; private set; } = "";

        public int value
        {
            get => _value;
            set
            {
                if (_options.Count == 0)
                {
                    return;
                }
                int clamped = Math.Clamp(value, 0, _options.Count - 1);
                if (clamped == _value)
                {
                    return;
                }
                _value = clamped;
                RefreshShownValue();
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            _options.AddRange(options);
            RefreshShownValue();
        }

        public void RefreshShownValue() => shownText = _value < _options.Count ? _options[_value] : "";
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Only the four pointer values exist here, numbered as in Unity. Unity's enum goes on with
    /// click, drag, drop, scroll, select, submit and cancel entries.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
    }

    public class BaseEventData
    {
        /// <summary>
        /// Unity's constructor is public and takes the EventSystem. Here it takes nothing and
        /// carries no data, so Host.Pointer hands listeners a bare object where Unity's
        /// EventTrigger would pass a PointerEventData.
        /// </summary>
        internal BaseEventData()
        {
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}
