// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUISkin, GUIStyle, GUIStyleState, GUIContent, TextAnchor); nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>Where text sits inside its rectangle.</summary>
    public enum TextAnchor
    {
        UpperLeft = 0
    }

    /// <summary>Text (and image) shown by a GUI control.</summary>
    public class GUIContent
    {
        /// <summary>Creates content holding the text.</summary>
        public GUIContent(string text)
        {
            this.text = text;
        }

        /// <summary>The text.</summary>
        public string text { get; set; }
    }

    /// <summary>The look of a GUIStyle in one state.</summary>
    public sealed class GUIStyleState
    {
        /// <summary>Text colour.</summary>
        public Color textColor { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>Look of a GUI control: font size, alignment, wrapping, text colour.</summary>
    public sealed class GUIStyle
    {
        // Size the default font stands for when fontSize is 0.
        private const int DefaultFontSize = 13;

        // Vertical padding above and below the text, in pixels.
        private const float VerticalPadding = 3f;

        /// <summary>Creates an empty style.</summary>
        public GUIStyle()
        {
        }

        /// <summary>Creates a copy of another style.</summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            normal.textColor = other.normal.textColor;
        }

        /// <summary>Font size in pixels; 0 means the font's default size.</summary>
        public int fontSize { get; set; }

        /// <summary>Where the text sits.</summary>
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        /// <summary>Whether long lines wrap to the width.</summary>
        public bool wordWrap { get; set; }

        /// <summary>Look in the normal state.</summary>
        public GUIStyleState normal { get; } = new GUIStyleState();

        /// <summary>
        /// Height the content needs at the given width: one line per text line (and per wrap when
        /// wordWrap is on, with characters taken as half the font size wide), plus padding.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int size = fontSize > 0 ? fontSize : DefaultFontSize;
            float lineHeight = Mathf.Ceil(size * 1.2f);
            string text = content?.text ?? string.Empty;
            int lines = 0;
            foreach (string line in text.Split('\n'))
            {
                int wrapped = 1;
                if (wordWrap && width > 0f)
                {
                    float lineWidth = line.Length * size * 0.5f;
                    wrapped = Math.Max(1, (int)Math.Ceiling(lineWidth / width));
                }
                lines += wrapped;
            }
            return lines * lineHeight + VerticalPadding * 2f;
        }
    }

    /// <summary>The set of styles GUI controls use.</summary>
    public sealed class GUISkin
    {
        /// <summary>Style of labels.</summary>
        public GUIStyle label { get; } = new GUIStyle();
    }

    /// <summary>Immediate-mode GUI controls; nothing is drawn here.</summary>
    public static class GUI
    {
        /// <summary>The current skin.</summary>
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Shows a text label (no-op).</summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
    }
}
