// A stand-in for the Unity engine: GameObject, a named holder of components with a Transform, active
// or not; objects made while Resources.Load asks the host are assets (prefabs), outside the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isAsset;
        internal bool dontDestroyOnLoad;
        private bool active = true;
        private readonly Transform transformComponent;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = Engine.creatingAssets;
            transformComponent = new Transform();
            transformComponent.gameObject = this;
            components.Add(transformComponent);
            if (!isAsset)
            {
                Engine.gameObjects.Add(this);
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        internal bool activeInHierarchy
        {
            get
            {
                Transform parent = transformComponent.parent;
                return active && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Activating wakes components that have not had Awake yet; deactivating stops the
        /// coroutines of the behaviours below, as Unity does.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            if (isAsset)
            {
                return;
            }
            if (value)
            {
                Engine.AwakeHierarchy(this);
            }
            else
            {
                Engine.StopCoroutines(this);
            }
        }

        /// <summary>
        /// Calls the method of that name, with the value when it takes one, on each behaviour of
        /// the object that has it; an exception in it is logged, as in Unity.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.SendMessage(behaviour, methodName, value);
            }
        }

        /// <summary>
        /// "/a/b" walks from a root named a; "a/b" from any object named a; a plain name matches
        /// any active object of that name.
        /// </summary>
        public static GameObject Find(string name)
        {
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (go.destroyed || go.name != parts[0] || !go.activeInHierarchy)
                {
                    continue;
                }
                if (fromRoot && go.transform.parent != null)
                {
                    continue;
                }
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    t = t.FindChild(parts[i]);
                }
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }
    }
}
