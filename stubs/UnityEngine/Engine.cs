// A stand-in for the Unity engine: the scene's objects and the frame loop (Awake, Start, FixedUpdate,
// Update, coroutines, OnGUI passes, end of frame, destruction, scene loading, quitting).
// StandIn.cs is the host's way in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static bool creatingAssets;
        static List<MonoBehaviour> deferredAwake;

        internal static int frame;
        static int phase;
        internal static float time;
        internal static float deltaTime;
        static float fixedTime;
        /// <summary>
        /// A constant of 0.02 seconds, unlike Unity, where Time.fixedDeltaTime can be set.
        /// </summary>
        internal const float fixedDeltaTime = 0.02f;

        internal static string loadedLevelName = string.Empty;
        internal static string pendingLevel;
        internal static bool quitCalled;
        internal static bool hasQuit;

        internal static List<DrawnControl> drawn = new List<DrawnControl>();

        // Messages, found once per type: private or public, declared on the type or a base.
        sealed class Messages
        {
            /// <summary>
            /// Only these seven messages are ever looked up and sent, so LateUpdate, OnEnable,
            /// OnDisable and OnLevelWasLoaded are never called on a behaviour here, unlike Unity,
            /// which sends them.
            /// </summary>
            internal MethodInfo Awake, Start, Update, FixedUpdate, OnGUI, OnDestroy, OnApplicationQuit;
        }

        static readonly Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();

        static Messages Of(MonoBehaviour behaviour)
        {
            Type type = behaviour.GetType();
            Messages m;
            if (!messages.TryGetValue(type, out m))
            {
                m = new Messages
                {
                    Awake = Find(type, "Awake"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    FixedUpdate = Find(type, "FixedUpdate"),
                    OnGUI = Find(type, "OnGUI"),
                    OnDestroy = Find(type, "OnDestroy"),
                    OnApplicationQuit = Find(type, "OnApplicationQuit"),
                };
                messages[type] = m;
            }
            return m;
        }

        static MethodInfo Find(Type type, string name, params Type[] parameters)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        // An exception in a message is logged and the frame goes on, as in Unity.
        static object Send(MonoBehaviour behaviour, MethodInfo method, params object[] arguments)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            return null;
        }

        internal static void SendMessage(MonoBehaviour behaviour, string name, object value)
        {
            if (value == null)
            {
                Send(behaviour, Find(behaviour.GetType(), name));
            }
            else
            {
                Send(behaviour, Find(behaviour.GetType(), name, value.GetType()), value);
            }
        }

        static bool Alive(MonoBehaviour b)
        {
            return !b.destroyed && !b.gameObject.destroyed;
        }

        static bool Running(MonoBehaviour b)
        {
            return Alive(b) && b.started && b.enabled && b.gameObject.activeInHierarchy;
        }

        // ---- Objects ----

        internal static void ComponentAdded(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null || component.gameObject.isAsset)
            {
                return;
            }
            behaviours.Add(behaviour);
            if (deferredAwake != null)
            {
                deferredAwake.Add(behaviour);
            }
            else if (component.gameObject.activeInHierarchy)
            {
                Awake(behaviour);
            }
        }

        static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken || !Alive(behaviour))
            {
                return;
            }
            behaviour.awoken = true;
            Send(behaviour, Of(behaviour).Awake);
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (deferredAwake != null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in go.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    Awake(behaviour);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                AwakeHierarchy(child.gameObject);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component component in go.components.ToArray())
                {
                    if (!component.destroyed && type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        internal static Object LoadAsset(string path)
        {
            Object asset;
            if (assets.TryGetValue(path, out asset))
            {
                return asset;
            }
            if (StandIn.ResourceLoader == null)
            {
                return null;
            }
            creatingAssets = true;
            try
            {
                asset = StandIn.ResourceLoader(path);
            }
            finally
            {
                creatingAssets = false;
            }
            if (asset != null)
            {
                assets[path] = asset;
            }
            return asset;
        }

        internal static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
            clone.SetActive(original.activeSelf);
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
            clone.transform.parent = parent;
            foreach (Component component in original.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component copy = (Component)component.CloneObject();
                copy.gameObject = clone;
                MonoBehaviour behaviour = copy as MonoBehaviour;
                if (behaviour != null)
                {
                    behaviour.awoken = false;
                    behaviour.started = false;
                }
                clone.components.Add(copy);
                // A copied behaviour on an active clone is awoken here, as soon as it is added, so
                // its Awake can run before the clone's later components and its children exist;
                // Unity calls Awake only once the whole copy has been built.
                ComponentAdded(copy);
            }
            foreach (Transform child in original.transform.children)
            {
                Instantiate(child.gameObject, clone.transform);
            }
            return clone;
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj != null && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.destroyed = true;
                go.transform.parent = null;
                gameObjects.Remove(go);
            }
            else if (component != null && !(component is Transform))
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else if (component == null)
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component.destroyed)
            {
                return;
            }
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviours.Remove(behaviour))
            {
                StopCoroutines(behaviour);
                if (behaviour.awoken)
                {
                    Send(behaviour, Of(behaviour).OnDestroy);
                }
            }
            component.destroyed = true;
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine c)
        {
            for (;;)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    more = false;
                }
                if (!more)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    Coroutine waiter = c.waiter;
                    c.waiter = null;
                    if (waiter != null && coroutines.Contains(waiter))
                    {
                        Step(waiter);
                    }
                    return;
                }
                object value = c.routine.Current;
                Coroutine nested = value as Coroutine;
                if (nested != null)
                {
                    if (nested.done)
                    {
                        continue;
                    }
                    nested.waiter = c;
                }
                c.current = value;
                c.yieldFrame = frame;
                c.yieldPhase = phase;
                WaitForSeconds wait = value as WaitForSeconds;
                if (wait != null)
                {
                    c.resumeTime = time + wait.seconds;
                }
                return;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            coroutines.RemoveAll(c => c.owner == owner);
        }

        internal static void StopCoroutines(GameObject go)
        {
            coroutines.RemoveAll(c => c.owner.gameObject == go || IsBelow(c.owner.gameObject, go));
        }

        static bool IsBelow(GameObject go, GameObject ancestor)
        {
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                if (t.gameObject == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        static void Resume(bool endOfFrame)
        {
            phase++;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || !coroutines.Contains(c))
                {
                    continue;
                }
                if (!Alive(c.owner))
                {
                    coroutines.Remove(c);
                    continue;
                }
                bool ready;
                object value = c.current;
                if (value is Coroutine)
                {
                    ready = false;
                }
                else if (value is WaitForEndOfFrame)
                {
                    ready = endOfFrame && c.yieldPhase < phase;
                }
                else if (endOfFrame || c.yieldFrame >= frame)
                {
                    ready = false;
                }
                else if (value is WaitForSeconds)
                {
                    ready = time >= c.resumeTime;
                }
                else if (value is WWW)
                {
                    ready = ((WWW)value).isDone;
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    Step(c);
                }
            }
        }

        // ---- The frame ----

        internal static void RunFrame(float delta)
        {
            if (hasQuit)
            {
                return;
            }
            frame++;
            deltaTime = delta;
            time += delta;
            Input.BeginFrame();
            GUIState.BeginFrame(drawn);

            StartBehaviours();

            // Catches up with one FixedUpdate per 0.02 seconds of elapsed time and has no upper
            // bound, so a one-second delta runs about 50 steps in a single frame, unlike Unity,
            // which limits the catch-up through Time.maximumDeltaTime.
            while (fixedTime + fixedDeltaTime <= time)
            {
                fixedTime += fixedDeltaTime;
                deltaTime = fixedDeltaTime;
                Broadcast(m => m.FixedUpdate);
                deltaTime = delta;
            }
            Broadcast(m => m.Update);
            Resume(false);

            RunGUI();
            Resume(true);

            foreach (Object obj in pendingDestroy.ToArray())
            {
                DestroyNow(obj);
            }
            pendingDestroy.Clear();

            if (quitCalled)
            {
                Quit();
            }
            else if (pendingLevel != null)
            {
                LoadLevel();
            }
            GUIState.EndFrame();
        }

        static void StartBehaviours()
        {
            for (;;)
            {
                MonoBehaviour[] ready = behaviours.Where(b => b.awoken && !b.started && Alive(b) && b.enabled && b.gameObject.activeInHierarchy).ToArray();
                if (ready.Length == 0)
                {
                    return;
                }
                foreach (MonoBehaviour behaviour in ready)
                {
                    if (!Alive(behaviour) || behaviour.started)
                    {
                        continue;
                    }
                    behaviour.started = true;
                    IEnumerator routine = Send(behaviour, Of(behaviour).Start) as IEnumerator;
                    if (routine != null)
                    {
                        StartCoroutine(behaviour, routine);
                    }
                }
            }
        }

        static void Broadcast(Func<Messages, MethodInfo> message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (Running(behaviour))
                {
                    Send(behaviour, message(Of(behaviour)));
                }
            }
        }

        // Each event gets a Layout pass first, as in Unity. Key and click events go front to back
        // (low depth first) and stop once used; Layout and Repaint go back to front.
        static void RunGUI()
        {
            List<MonoBehaviour> list = behaviours.Where(b => Running(b) && Of(b).OnGUI != null).ToList();
            if (list.Count == 0)
            {
                drawn = new List<DrawnControl>();
                return;
            }
            List<MonoBehaviour> back = list.OrderByDescending(b => b.guiDepth).ToList();
            List<MonoBehaviour> front = list.OrderBy(b => b.guiDepth).ToList();
            foreach (KeyCode key in Input.keysDown.ToArray())
            {
                GUIPass(back, EventType.Layout, KeyCode.None);
                GUIPass(front, EventType.KeyDown, key);
            }
            if (GUIState.HasClick)
            {
                GUIPass(back, EventType.Layout, KeyCode.None);
                // A click reaches OnGUI only as a MouseUp event, unlike Unity, which also sends a
                // MouseDown before it.
                GUIPass(front, EventType.MouseUp, KeyCode.None);
            }
            GUIPass(back, EventType.Layout, KeyCode.None);
            GUIState.recording = new List<DrawnControl>();
            GUIPass(back, EventType.Repaint, KeyCode.None);
            drawn = GUIState.recording;
            GUIState.recording = null;
        }

        static void GUIPass(List<MonoBehaviour> list, EventType type, KeyCode key)
        {
            Event e = new Event(type, key);
            bool input = type != EventType.Layout && type != EventType.Repaint;
            Event.current = e;
            try
            {
                foreach (MonoBehaviour behaviour in list)
                {
                    if (input && e.type == EventType.Used)
                    {
                        break;
                    }
                    if (!Running(behaviour))
                    {
                        continue;
                    }
                    GUIState.BeginBehaviour(behaviour);
                    Send(behaviour, Of(behaviour).OnGUI);
                    behaviour.guiDepth = GUI.depth;
                }
            }
            finally
            {
                GUIState.owner = null;
                Event.current = null;
            }
        }

        // ---- Scenes and quitting ----

        static void LoadLevel()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            loadedLevelName = name;
            List<MonoBehaviour> loaded = deferredAwake = new List<MonoBehaviour>();
            try
            {
                if (StandIn.SceneLoader == null)
                {
                    throw new InvalidOperationException("No scene loader is set.");
                }
                StandIn.SceneLoader(name);
            }
            catch (Exception ex)
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded: " + ex.Message);
            }
            finally
            {
                deferredAwake = null;
            }
            foreach (MonoBehaviour behaviour in loaded)
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    Awake(behaviour);
                }
            }
        }

        static void Quit()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (Alive(behaviour) && behaviour.awoken)
                {
                    Send(behaviour, Of(behaviour).OnApplicationQuit);
                }
            }
            PlayerPrefs.Save();
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            hasQuit = true;
        }
    }
}
