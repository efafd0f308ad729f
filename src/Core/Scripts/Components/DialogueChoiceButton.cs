/*
 * Shows one dialogue choice on a UI Button, keeps the choice and its index for later lookup, and
 * tints the button image for normal, hover, pressed and disabled states. Initialize fills the text
 * and decides availability; SetEnabled and the pointer methods afterwards only change interactable
 * state and colors.
 */
using DialogueSystem.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DialogueSystem.Components
{
    /// <summary>
    /// Компонент кнопки выбора в диалоге
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class DialogueChoiceButton : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("TMP текст для отображения текста выбора")]
        public TextMeshProUGUI ChoiceText;

        [Tooltip("Изображение кнопки (опционально)")]
        public Image ButtonImage;

        [Header("Colors")]
        [Tooltip("Цвет при наведении")]
        public Color HoverColor = new(0.8f, 0.9f, 1f, 1f);

        [Tooltip("Цвет при нажатии")]
        public Color PressedColor = new(0.6f, 0.7f, 0.9f, 1f);

        [Tooltip("Цвет в обычном состоянии")]
        public Color NormalColor = new(1f, 1f, 1f, 1f);

        [Tooltip("Цвет недоступной кнопки")]
        public Color DisabledColor = new(0.5f, 0.5f, 0.5f, 1f);

        private Button _button;
        private DialogueChoice _currentChoice;
        private int _choiceIndex;

        private void Awake()
        {
            _button = GetComponent<Button>();

            // Unassigned references fall back to the first TMP text on this object or its children
            // and to an Image on this object; either may still stay null.
            if (ChoiceText == null)
            {
                ChoiceText = GetComponentInChildren<TextMeshProUGUI>();
            }

            if (ButtonImage == null)
            {
                ButtonImage = GetComponent<Image>();
            }
        }

        private void OnEnable()
        {
            if (_button != null)
            {
                _button.onClick.AddListener(OnChoiceClicked);
            }
        }

        private void OnDisable()
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnChoiceClicked);
            }
        }

        public void Initialize(DialogueChoice choice, int index, DialogueManager manager)
        {
            _currentChoice = choice;
            _choiceIndex = index;

            if (ChoiceText != null)
            {
                ChoiceText.text = choice.Text;
            }

            // A choice counts as available only when its Condition is null or empty; any condition
            // text disables the button.
            bool isAvailable = string.IsNullOrEmpty(choice.Condition);
            SetEnabled(isAvailable);
        }

        private void OnChoiceClicked()
        {
        }

        public void SetEnabled(bool enabled)
        {
            if (_button != null)
            {
                _button.interactable = enabled;
            }

            if (ButtonImage != null)
            {
                // A disabled button keeps DisabledColor, because the pointer methods below recolor
                // only while interactable.
                ButtonImage.color = enabled ? NormalColor : DisabledColor;
            }
        }

        public int GetChoiceIndex()
        {
            return _choiceIndex;
        }

        public DialogueChoice GetChoice()
        {
            return _currentChoice;
        }

        public void OnPointerEnter()
        {
            if (ButtonImage != null && _button.interactable)
            {
                ButtonImage.color = HoverColor;
            }
        }

        public void OnPointerExit()
        {
            if (ButtonImage != null && _button.interactable)
            {
                ButtonImage.color = NormalColor;
            }
        }

        public void OnPointerDown()
        {
            if (ButtonImage != null && _button.interactable)
            {
                ButtonImage.color = PressedColor;
            }
        }

        public void OnPointerUp()
        {
            if (ButtonImage != null && _button.interactable)
            {
                // Release returns to HoverColor on the assumption the pointer is still over the
                // button; OnPointerExit then restores NormalColor.
                ButtonImage.color = HoverColor;
            }
        }
    }
}
