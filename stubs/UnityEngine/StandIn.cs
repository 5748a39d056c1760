// A stand-in for the Unity engine: the surface a host program uses to play the engine's part
// (scene loader, resources, paths, frames, keys, on-screen keyboard text, clicks, and what was drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host's way into the stand-in engine. A typical start: set the paths, SceneLoader and
    /// ResourceLoader, call Application.LoadLevel(first scene), then RunFrame in a loop.
    /// </summary>
    public static class StandIn
    {
        private static string playerPrefsPath;

        /// <summary>
        /// Called at the end of the frame in which Application.LoadLevel(name) was called, after the
        /// old scene's objects (except DontDestroyOnLoad ones) are destroyed. It builds the scene
        /// with new GameObject(name) and AddComponent(type); Awake runs for them when it returns.
        /// </summary>
        public static Action<string> SceneLoader { get; set; }

        /// <summary>
        /// Answers Resources.Load(path); GameObjects it creates are assets (prefabs): outside the
        /// scene, never woken, copied into the scene by Object.Instantiate. Each answer is kept.
        /// </summary>
        public static Func<string, Object> ResourceLoader { get; set; }

        /// <summary>Application.streamingAssetsPath; Application.dataPath is its parent folder.</summary>
        public static string StreamingAssetsPath { get; set; }

        /// <summary>The file PlayerPrefs is kept in; setting it reads the file if it exists.</summary>
        public static string PlayerPrefsPath
        {
            get { return playerPrefsPath; }
            set
            {
                playerPrefsPath = value;
                PlayerPrefs.Load();
            }
        }

        /// <summary>Debug.isDebugBuild: a development build shows the development-only screens and items.</summary>
        public static bool DebugBuild { get; set; }

        /// <summary>Where Debug.Log and LogWarning write (errors go to Console.Error).</summary>
        public static TextWriter LogWriter { get; set; }

        static StandIn()
        {
            StreamingAssetsPath = string.Empty;
            LogWriter = Console.Out;
        }

        /// <summary>
        /// One frame: time advances by deltaTime; Start (a coroutine Start runs as one) for new
        /// behaviours; FixedUpdate per 0.02 s of time; Update; coroutines; the OnGUI passes (Layout
        /// before each of: a KeyDown per pressed key, a click, Repaint, which is recorded in Drawn);
        /// WaitForEndOfFrame coroutines; Destroy; then Quit or a pending scene load.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Engine.RunFrame(deltaTime);
        }

        /// <summary>
        /// The key goes down in the next frame (Input.GetKeyDown and GetKey, and a KeyDown event
        /// in OnGUI) and is up again the frame after.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            Input.pendingKeys.Add(key);
        }

        /// <summary>The virtual button ("Fire1") is down in the next frame (Input.GetButtonDown).</summary>
        public static void PressButton(string name)
        {
            Input.pendingButtons.Add(name);
        }

        /// <summary>
        /// In the next frame the control Drawn[index] is clicked: a Button returns true, a Toggle
        /// flips, a SelectionGrid cell is chosen, a TextArea takes the keyboard focus.
        /// Disabled controls ignore the click.
        /// </summary>
        public static void Click(int index)
        {
            GUIState.pendingClick = index;
        }

        /// <summary>
        /// The text control with the keyboard focus returns the text in the next frame; false when
        /// no text control has the focus.
        /// </summary>
        public static bool Type(string text)
        {
            if (!GUIState.HasFocus)
            {
                return false;
            }
            GUIState.typedText = text;
            return true;
        }

        /// <summary>The on-screen keyboard last opened by TouchScreenKeyboard.Open, while it is open.</summary>
        public static TouchScreenKeyboard Keyboard
        {
            get
            {
                TouchScreenKeyboard keyboard = TouchScreenKeyboard.latest;
                return keyboard != null && keyboard.active && !keyboard.done ? keyboard : null;
            }
        }

        /// <summary>Gives the open keyboard its text; done closes it as the user's Done would.</summary>
        public static void SetKeyboardText(string text, bool done)
        {
            TouchScreenKeyboard keyboard = Keyboard;
            if (keyboard != null)
            {
                keyboard.text = text;
                keyboard.done = done;
            }
        }

        /// <summary>What the last frame's Repaint pass drew, back to front, indexed for Click.</summary>
        public static IList<DrawnControl> Drawn
        {
            get { return Engine.drawn.AsReadOnly(); }
        }

        /// <summary>The scene's game objects, in the order they were made.</summary>
        public static IList<GameObject> GameObjects
        {
            get { return Engine.gameObjects.Where(go => !go.destroyed).ToList().AsReadOnly(); }
        }

        /// <summary>The components of a game object, its Transform first.</summary>
        public static Component[] ComponentsOf(GameObject gameObject)
        {
            return gameObject.components.Where(c => !c.destroyed).ToArray();
        }

        /// <summary>The quit has run (OnApplicationQuit, PlayerPrefs saved, all destroyed); RunFrame does nothing more.</summary>
        public static bool HasQuit
        {
            get { return Engine.hasQuit; }
        }
    }

    /// <summary>One control drawn in a Repaint pass.</summary>
    public sealed class DrawnControl
    {
        /// <summary>The position in StandIn.Drawn, the number to pass to StandIn.Click.</summary>
        public int Index { get; internal set; }

        /// <summary>Label, Box, Button, Toggle, TextArea, SelectionGrid, Texture or Window.</summary>
        public string Kind { get; internal set; }

        public string Text { get; internal set; }

        public Texture Image { get; internal set; }

        /// <summary>In GUI coordinates (groups and areas applied, GUI.matrix not).</summary>
        public Rect Rect { get; internal set; }

        /// <summary>GUI.enabled when it was drawn.</summary>
        public bool Enabled { get; internal set; }

        /// <summary>The name given by GUI.SetNextControlName, if any.</summary>
        public string Name { get; internal set; }

        /// <summary>The behaviour whose OnGUI drew it.</summary>
        public MonoBehaviour Owner { get; internal set; }

        internal int LocalIndex { get; set; }
    }
}
