// Stand-ins for the labels of Unity UI (Text) and TextMesh Pro (TMP_Text): the members Runeheim Core
// reads and sets, with sizes measured plainly from the characters.
using System;
using System.Linq;
using UnityEngine;

namespace UnityEngine
{
    internal static class TextMeasure
    {
        /// <summary>
        /// A wide (CJK) character is the font size wide, any other half of it; a line is the font
        /// size tall. With a width above 0, each line wraps at it.
        /// </summary>
        internal static Vector2 Size(string text, float fontSize, float width)
        {
            var lines = (text ?? "").Split('\n').Select(l => l.Sum(c => c >= '\u2E80' ? 1f : 0.5f) * fontSize).ToList();
            int rows = lines.Sum(w => width > 0 ? Math.Max(1, (int)Math.Ceiling(w / width)) : 1);
            return new Vector2(width > 0 ? Math.Min(lines.Max(), width) : lines.Max(), rows * fontSize);
        }
    }
}

namespace UnityEngine.UI
{
    public enum HorizontalWrapMode { Wrap, Overflow }

    public class Text : MonoBehaviour
    {
        public string text;
        public int fontSize = 14;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize, resizeTextMaxSize;
        public HorizontalWrapMode horizontalOverflow;
        public RectTransform rectTransform { get; } = new RectTransform();
        public float preferredWidth => TextMeasure.Size(text, fontSize, 0).x;
        public float preferredHeight => TextMeasure.Size(text, fontSize, horizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : 0).y;
    }
}

namespace TMPro
{
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public float fontSize = 36;
        public bool enableAutoSizing;
        public float fontSizeMin, fontSizeMax;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public RectTransform rectTransform { get; } = new RectTransform();

        /// <summary>The size the text wants; a width of 0 measures it unwrapped.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height) => TextMeasure.Size(text, fontSize, width);
    }
}
