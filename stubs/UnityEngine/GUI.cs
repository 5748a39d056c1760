// A stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUILayoutUtility, GUIUtility,
// Event). Nothing is rendered: each control is recorded in the Repaint pass (StandIn.Drawn) and the
// control the host clicked (StandIn.Click) answers in the click pass. GUILayout places controls one
// after another in their group (sizes from Width/Height options or a rough text size).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numbers; the names are logged.
    public enum EventType
    {
        MouseUp = 1,
        KeyDown = 4,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public sealed class Event
    {
        /// <summary>The event of the OnGUI pass running now; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        internal Event(EventType type, KeyCode keyCode)
        {
            this.type = type;
            this.keyCode = keyCode;
        }

        public EventType type { get; internal set; }

        public KeyCode keyCode { get; private set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    // The state of the OnGUI call running now, the recording, and the host's click.
    internal static class GUIState
    {
        internal static int pendingClick = -1;
        static MonoBehaviour clickOwner;
        static int clickLocal = -1;
        // The text control a click gave the keyboard focus, and the text the host typed into it.
        static MonoBehaviour focusOwner;
        static int focusLocal = -1;
        internal static string typedText;

        internal static List<DrawnControl> recording;
        internal static MonoBehaviour owner;
        static int local;
        internal static string nextControlName;

        internal static bool enabled = true;
        internal static Color color = new Color(1f, 1f, 1f, 1f);
        internal static Matrix4x4 matrix = Matrix4x4.identity;
        internal static GUISkin skin;
        internal static int depth;
        static GUISkin defaultSkin;

        static readonly List<Vector2> origins = new List<Vector2>();
        static float ox;
        static float oy;
        static readonly List<LayoutGroup> groups = new List<LayoutGroup>();
        internal static Rect lastRect;

        sealed class LayoutGroup
        {
            internal bool horizontal;
            internal bool area;
            internal float x, y, cx, cy, w, h;
            internal float fixedW = -1f, fixedH = -1f;
        }

        internal static bool HasClick
        {
            get { return (object)clickOwner != null; }
        }

        internal static GUISkin DefaultSkin
        {
            get { return defaultSkin ?? (defaultSkin = new GUISkin()); }
        }

        // The click the host chose on the last frame's drawing is found again by its behaviour and
        // its place in that behaviour's OnGUI.
        internal static void BeginFrame(List<DrawnControl> last)
        {
            clickOwner = null;
            clickLocal = -1;
            if (pendingClick >= 0 && pendingClick < last.Count)
            {
                clickOwner = last[pendingClick].Owner;
                clickLocal = last[pendingClick].LocalIndex;
            }
            pendingClick = -1;
        }

        internal static void EndFrame()
        {
            clickOwner = null;
        }

        internal static bool HasFocus
        {
            get { return (object)focusOwner != null && !focusOwner.destroyed && !focusOwner.gameObject.destroyed; }
        }

        /// <summary>
        /// For the text control just recorded: a click gives it the focus; while it has the focus,
        /// the text the host typed is returned once (null when there is none).
        /// </summary>
        internal static string Typed(bool clicked)
        {
            if (clicked)
            {
                focusOwner = owner;
                focusLocal = local - 1;
            }
            string typed = typedText;
            if (typed == null || !ReferenceEquals(owner, focusOwner) || local - 1 != focusLocal)
            {
                return null;
            }
            typedText = null;
            return typed;
        }

        // Unity resets the GUI state for each behaviour's OnGUI.
        internal static void BeginBehaviour(MonoBehaviour behaviour)
        {
            owner = behaviour;
            local = 0;
            nextControlName = null;
            enabled = true;
            color = new Color(1f, 1f, 1f, 1f);
            matrix = Matrix4x4.identity;
            skin = null;
            depth = behaviour.guiDepth;
            origins.Clear();
            ox = 0f;
            oy = 0f;
            groups.Clear();
            groups.Add(new LayoutGroup());
            lastRect = new Rect(0f, 0f, 0f, 0f);
        }

        /// <summary>Records the control in a Repaint pass; true if it is the clicked one in the click pass.</summary>
        internal static bool Control(string kind, string text, Texture image, Rect rect)
        {
            int index = local++;
            string name = nextControlName;
            nextControlName = null;
            if (recording != null && (object)owner != null)
            {
                recording.Add(new DrawnControl
                {
                    Index = recording.Count,
                    Kind = kind,
                    Text = text,
                    Image = image,
                    Rect = new Rect(rect.x + ox, rect.y + oy, rect.width, rect.height),
                    Enabled = enabled,
                    Name = name,
                    Owner = owner,
                    LocalIndex = index,
                });
            }
            Event e = Event.current;
            if (e != null && e.type == EventType.MouseUp && (object)owner != null && ReferenceEquals(owner, clickOwner) && index == clickLocal && enabled)
            {
                e.Use();
                return true;
            }
            return false;
        }

        internal static void PushOrigin(float x, float y)
        {
            origins.Add(new Vector2(ox, oy));
            ox += x;
            oy += y;
        }

        internal static void PopOrigin()
        {
            if (origins.Count > 0)
            {
                Vector2 previous = origins[origins.Count - 1];
                origins.RemoveAt(origins.Count - 1);
                ox = previous.x;
                oy = previous.y;
            }
        }

        internal static Vector2 Unclip(Vector2 point)
        {
            return new Vector2(point.x + ox, point.y + oy);
        }

        static LayoutGroup Top
        {
            get { return groups[groups.Count - 1]; }
        }

        internal static Rect Place(float width, float height)
        {
            LayoutGroup g = Top;
            Rect rect = new Rect(g.cx, g.cy, width, height);
            if (g.horizontal)
            {
                g.cx += width;
            }
            else
            {
                g.cy += height;
            }
            g.w = Math.Max(g.w, rect.xMax - g.x);
            g.h = Math.Max(g.h, rect.yMax - g.y);
            lastRect = rect;
            return rect;
        }

        internal static Rect Place(GUIStyle style, string text, Texture image, GUILayoutOption[] options)
        {
            Vector2 size = image != null
                ? new Vector2(image.width, image.height)
                : (style ?? GUI.skin.label).CalcSize(new GUIContent { text = text });
            float width = Option(options, GUILayoutOption.Kind.Width, size.x);
            float height = Option(options, GUILayoutOption.Kind.Height, size.y);
            width = Math.Max(width, Option(options, GUILayoutOption.Kind.MinWidth, 0f));
            return Place(width, height);
        }

        internal static void Space(float pixels)
        {
            LayoutGroup g = Top;
            if (g.horizontal)
            {
                g.cx += pixels;
                g.w = Math.Max(g.w, g.cx - g.x);
            }
            else
            {
                g.cy += pixels;
                g.h = Math.Max(g.h, g.cy - g.y);
            }
        }

        internal static void BeginLayoutGroup(bool horizontal, GUILayoutOption[] options)
        {
            LayoutGroup parent = Top;
            groups.Add(new LayoutGroup
            {
                horizontal = horizontal,
                x = parent.cx,
                y = parent.cy,
                cx = parent.cx,
                cy = parent.cy,
                fixedW = Option(options, GUILayoutOption.Kind.Width, -1f),
                fixedH = Option(options, GUILayoutOption.Kind.Height, -1f),
            });
        }

        // As in Unity, an End pops whatever group is on top, so unbalanced Begin/End calls nest the
        // way they would there.
        internal static void EndLayoutGroup()
        {
            if (groups.Count <= 1)
            {
                return;
            }
            LayoutGroup g = Top;
            groups.RemoveAt(groups.Count - 1);
            if (!g.area)
            {
                Place(g.fixedW >= 0f ? g.fixedW : g.w, g.fixedH >= 0f ? g.fixedH : g.h);
            }
        }

        internal static void BeginArea(Rect rect)
        {
            PushOrigin(rect.x, rect.y);
            groups.Add(new LayoutGroup { area = true, fixedW = rect.width, fixedH = rect.height });
        }

        internal static void EndArea()
        {
            EndLayoutGroup();
            PopOrigin();
        }

        // A window's function lays out on its own: whatever it leaves open is closed after it.
        internal static void RunWindow(Rect rect, GUI.WindowFunction func, int id)
        {
            int groupCount = groups.Count;
            int originCount = origins.Count;
            BeginArea(rect);
            try
            {
                func(id);
            }
            finally
            {
                while (origins.Count > originCount)
                {
                    PopOrigin();
                }
                groups.RemoveRange(groupCount, groups.Count - groupCount);
            }
        }

        internal static float Option(GUILayoutOption[] options, GUILayoutOption.Kind kind, float fallback)
        {
            if (options != null)
            {
                foreach (GUILayoutOption option in options)
                {
                    if (option != null && option.kind == kind)
                    {
                        return option.value;
                    }
                }
            }
            return fallback;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static bool enabled
        {
            get { return GUIState.enabled; }
            set { GUIState.enabled = value; }
        }

        public static Color color
        {
            get { return GUIState.color; }
            set { GUIState.color = value; }
        }

        /// <summary>Higher depth is drawn further back; it orders the behaviours' OnGUI from the next frame.</summary>
        public static int depth
        {
            get { return GUIState.depth; }
            set { GUIState.depth = value; }
        }

        public static Matrix4x4 matrix
        {
            get { return GUIState.matrix; }
            set { GUIState.matrix = value; }
        }

        /// <summary>Null sets the default skin back.</summary>
        public static GUISkin skin
        {
            get { return GUIState.skin ?? GUIState.DefaultSkin; }
            set { GUIState.skin = value; }
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            // The style argument is ignored and nothing is drawn here, unlike Unity, where the
            // style sets how the label looks.
            GUIState.Control("Label", text, null, position);
        }

        public static void Label(Rect position, Texture image)
        {
            GUIState.Control("Label", null, image, position);
        }

        public static void Label(Rect position, Texture image, GUIStyle style)
        {
            GUIState.Control("Label", null, image, position);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            GUIState.Control("Box", text, null, position);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return GUIState.Control("Button", text, null, position);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            GUIState.Control("Texture", null, image, position);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            // texCoords is ignored here; Unity draws only the part of the texture that those
            // coordinates select.
            GUIState.Control("Texture", null, image, position);
        }

        public static void BeginGroup(Rect position)
        {
            // This only shifts the origin of later controls by the group's position; Unity also
            // clips the group's contents to its rect.
            GUIState.PushOrigin(position.x, position.y);
        }

        public static void BeginGroup(Rect position, GUIStyle style)
        {
            GUIState.PushOrigin(position.x, position.y);
        }

        public static void BeginGroup(Rect position, Texture image, GUIStyle style)
        {
            GUIState.PushOrigin(position.x, position.y);
        }

        public static void EndGroup()
        {
            GUIState.PopOrigin();
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            return BeginScrollView(position, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical, null, null, null);
        }

        // Non-public and the only non-public overload: the code finds it by reflection.
        internal static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background)
        {
            // This only shifts the origin and returns the scroll position unchanged, with no
            // scrollbars or clipping; Unity clips the view, draws scrollbars and returns the
            // position the user scrolled to.
            GUIState.PushOrigin(position.x - scrollPosition.x, position.y - scrollPosition.y);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUIState.PopOrigin();
        }

        /// <summary>
        /// This does nothing here; Unity scrolls the enclosing scroll views so that the rect
        /// becomes visible.
        /// </summary>
        public static void ScrollTo(Rect position)
        {
        }

        public static void SetNextControlName(string name)
        {
            GUIState.nextControlName = name;
        }

        /// <summary>The window is recorded, then its function runs at once inside the window's rect.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            return Window(id, clientRect, func, text, null);
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            GUIState.Control("Window", text, null, clientRect);
            GUIState.RunWindow(clientRect, func, id);
            // This always returns the rect it was given; Unity returns the rect as moved by the
            // user dragging the window.
            return clientRect;
        }

        /// <summary>
        /// This does nothing here; Unity lets the user drag the window with the mouse.
        /// </summary>
        public static void DragWindow()
        {
        }

        /// <summary>
        /// This does nothing here; Unity brings that window to the front.
        /// </summary>
        public static void FocusWindow(int windowID)
        {
        }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind
        {
            Width,
            Height,
            MinWidth,
        }

        internal readonly Kind kind;
        internal readonly float value;

        internal GUILayoutOption(Kind kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        }

        public static GUILayoutOption MinWidth(float minWidth)
        {
            return new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth);
        }

        public static void BeginArea(Rect screenRect)
        {
            GUIState.BeginArea(screenRect);
        }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
            // The style and text are ignored here; Unity draws them as the area's background.
            GUIState.BeginArea(screenRect);
        }

        public static void BeginArea(Rect screenRect, string text, GUIStyle style)
        {
            GUIState.BeginArea(screenRect);
        }

        public static void EndArea()
        {
            GUIState.EndArea();
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            GUIState.BeginLayoutGroup(true, options);
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
            // The style is ignored here; Unity draws it behind the group and lets its padding
            // shift the contents.
            GUIState.BeginLayoutGroup(true, options);
        }

        public static void EndHorizontal()
        {
            GUIState.EndLayoutGroup();
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            GUIState.BeginLayoutGroup(false, options);
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.BeginLayoutGroup(false, options);
        }

        public static void BeginVertical(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.BeginLayoutGroup(false, options);
        }

        public static void EndVertical()
        {
            GUIState.EndLayoutGroup();
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // This lays out as a plain vertical group and returns the position unchanged; Unity
            // clips the contents, adds scrollbars and returns the position the user scrolled to.
            GUIState.BeginLayoutGroup(false, options);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUIState.EndLayoutGroup();
        }

        public static void Space(float pixels)
        {
            GUIState.Space(pixels);
        }

        /// <summary>
        /// This does nothing here; in Unity a flexible space takes up whatever room is left in its
        /// group.
        /// </summary>
        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Label(text, null, options);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.Control("Label", text, null, GUIState.Place(style, text, null, options));
        }

        public static void Label(Texture image, params GUILayoutOption[] options)
        {
            Label(image, null, options);
        }

        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.Control("Label", null, image, GUIState.Place(style, null, image, options));
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
            Box(text, null, options);
        }

        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.Control("Box", text, null, GUIState.Place(style, text, null, options));
        }

        public static void Box(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIState.Control("Box", null, image, GUIState.Place(style, null, image, options));
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return Button(text, null, options);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUIState.Control("Button", text, null, GUIState.Place(style, text, null, options));
        }

        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUIState.Control("Button", null, image, GUIState.Place(style, null, image, options));
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            bool clicked = GUIState.Control("Toggle", text, null, GUIState.Place(null, text, null, options));
            return clicked ? !value : value;
        }

        /// <summary>A click gives it the focus; it returns the text the host then types (StandIn.Type), else its input.</summary>
        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            return TextArea(text, null, options);
        }

        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            bool clicked = GUIState.Control("TextArea", text, null, GUIState.Place(style, text, null, options));
            // Text the host types replaces the whole contents here; Unity edits the text key by
            // key at the cursor.
            return GUIState.Typed(clicked) ?? text;
        }

        /// <summary>Each cell is recorded as a control; a clicked cell becomes the selection.</summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            int columns = Math.Max(1, xCount);
            int rows = (texts.Length + columns - 1) / columns;
            float cellHeight = GUI.skin.button.CalcSize(new GUIContent { text = "X" }).y;
            // Without a Width option, the grid and each of its cells get zero width here, unlike
            // Unity, where the grid still takes a width from the layout.
            float width = GUIState.Option(options, GUILayoutOption.Kind.Width, 0f);
            Rect grid = GUIState.Place(width, rows * cellHeight);
            int result = selected;
            for (int i = 0; i < texts.Length; i++)
            {
                Rect cell = new Rect(grid.x + (i % columns) * width / columns, grid.y + (i / columns) * cellHeight, width / columns, cellHeight);
                if (GUIState.Control("SelectionGrid", texts[i], null, cell))
                {
                    result = i;
                }
            }
            return result;
        }
    }

    public static class GUILayoutUtility
    {
        /// <summary>The rect of the last GUILayout control or group, in the current area's coordinates.</summary>
        public static Rect GetLastRect()
        {
            return GUIState.lastRect;
        }
    }

    public static class GUIUtility
    {
        // Non-public, as in Unity 4: the code finds it by reflection.
        internal static string systemCopyBuffer { get; set; }

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
        {
            Vector2 point = GUIState.Unclip(guiPoint);
            Vector3 screen = GUIState.matrix.MultiplyPoint3x4(new Vector3(point.x, point.y, 0f));
            return new Vector2(screen.x, screen.y);
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector2 point = GUIState.Unclip(pivotPoint);
            GUIState.matrix =
                Matrix4x4.TRS(new Vector3(point.x, point.y, 0f), Quaternion.Euler(0f, 0f, angle), Vector3.one) *
                Matrix4x4.TRS(new Vector3(-point.x, -point.y, 0f), Quaternion.identity, Vector3.one) *
                GUIState.matrix;
        }
    }
}
