// Stand-in for Unity's UI and event system as the game ships them (its own fork, with the Youthcat text
// triggers), which are not on this machine: the members src/ calls, plus a host's click on a text field.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI.Youthcat;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right }
        public InputButton button;
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public Color color;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool raycastTarget = true;

        // The game's event for a click on the text, with what lies under it.
        public event Action<PointerEventData, TextTriggerBounds> onTriggerClick;
        internal void RaiseTriggerClick(PointerEventData e, TextTriggerBounds bounds) => onTriggerClick?.Invoke(e, bounds);
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class InputField : MonoBehaviour
    {
        private static InputField _focused;
        public string text = "";
        public Text textComponent;
        public int selectionAnchorPosition, selectionFocusPosition;
        // The text as the game colours it; the colours are the renderer's and not rebuilt.
        public string colorText;

        public bool isFocused => _focused == this;
        public void ActivateInputField() => _focused = this;

        public int caretPosition
        {
            get => selectionFocusPosition;
            set => selectionAnchorPosition = selectionFocusPosition = value;
        }

        // Shows the text in textComponent.
        public void ForceLabelUpdate() => textComponent.text = text;

        // The game's: inserts at the caret, replacing any selection, and puts the caret after the insertion.
        public void InsertGeneralString(string str, bool flag)
        {
            int from = Math.Min(selectionAnchorPosition, selectionFocusPosition);
            text = text.Remove(from, Math.Abs(selectionFocusPosition - selectionAnchorPosition)).Insert(from, str);
            caretPosition = from + str.Length;
            ForceLabelUpdate();
        }

        public void CalculateColorText(bool force) => colorText = text;

        // A player's click at a character index: the caret goes there, then the text's trigger reports it.
        public void Click(int index, PointerEventData.InputButton button)
        {
            caretPosition = index;
            textComponent.GetComponent<TextEventTrigger>().Click(index, button);
        }
    }
}

namespace UnityEngine.UI.Youthcat
{
    public struct TextTriggerBounds
    {
        public int index, iconId, type; // type 2: an icon
    }

    public class TextEventTrigger : MonoBehaviour
    {
        private static readonly Regex IconTag = new Regex(@"\\([A-Za-z0-9]+)-?;");
        public InputField inputField;
        public bool enableIconHover;

        // Raises the Text's onTriggerClick with what lies under the index: an icon only while icon hover is on.
        internal void Click(int index, PointerEventData.InputButton button)
        {
            var label = GetComponent<Text>();
            var bounds = new TextTriggerBounds { index = index };
            if (enableIconHover)
                foreach (Match m in IconTag.Matches(label.text))
                    if (index >= m.Index && index < m.Index + m.Length)
                    {
                        bounds.iconId = LDB.signals.IdOf(m.Groups[1].Value);
                        bounds.type = bounds.iconId != 0 ? 2 : 0;
                    }
            label.RaiseTriggerClick(new PointerEventData { button = button }, bounds);
        }
    }
}
