// A stand-in for the Unity engine: GUIStyle, GUIStyleState, GUISkin, GUISettings and GUIContent as
// data holders; CalcSize gives a rough size from the text's length and the font size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            normal = new GUIStyleState { background = other.normal.background };
        }

        public string name { get; set; }

        public int fontSize { get; set; }

        public GUIStyleState normal { get; private set; }

        /// <summary>About 0.6 of the font size (12 by default) per character, 1.2 per line, plus padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 12;
            string[] lines = (content == null || content.text == null ? string.Empty : content.text).Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2((float)Math.Ceiling(longest * size * 0.6f) + 8f, (float)Math.Ceiling(lines.Length * size * 1.2f) + 6f);
        }

        /// <summary>The current skin's style of that name.</summary>
        public static implicit operator GUIStyle(string str)
        {
            return GUI.skin.GetStyle(str);
        }
    }

    public class GUISettings
    {
        public Color cursorColor { get; set; }
    }

    public sealed class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        public GUISkin()
        {
            settings = new GUISettings();
        }

        public GUIStyle box { get { return GetStyle("box"); } }
        public GUIStyle button { get { return GetStyle("button"); } }
        public GUIStyle label { get { return GetStyle("label"); } }
        public GUIStyle textArea { get { return GetStyle("textArea"); } }
        public GUIStyle textField { get { return GetStyle("textField"); } }
        public GUIStyle toggle { get { return GetStyle("toggle"); } }

        public GUISettings settings { get; private set; }

        /// <summary>Any name answers with a style of that name, made on first use.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style;
            if (!styles.TryGetValue(styleName, out style))
            {
                style = new GUIStyle { name = styleName };
                styles[styleName] = style;
            }
            return style;
        }
    }
}
