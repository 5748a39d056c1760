// A stand-in for the Unity engine: Object, the base of every engine object, with Unity's "fake null"
// for destroyed objects and the static find, destroy and instantiate calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return this == (other as Object);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return (name ?? string.Empty) + " (" + GetType().FullName + ")";
        }

        internal Object CloneObject()
        {
            Object clone = (Object)MemberwiseClone();
            clone.destroyed = false;
            return clone;
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Engine.DestroyLater(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        /// <summary>Keeps the object's root game object through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component component = target as Component;
            if (component != null)
            {
                go = component.gameObject;
            }
            if (go == null)
            {
                return;
            }
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
            }
            go.dontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            return Engine.FindObjects(type).FirstOrDefault();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Engine.FindObjects(type).ToArray();
        }

        /// <summary>Active objects of the scene only: no assets, nothing inactive.</summary>
        public static Object[] FindSceneObjectsOfType(Type type)
        {
            return Engine.FindObjects(type).ToArray();
        }

        /// <summary>
        /// A game object (a prefab from Resources.Load, or a scene object) is copied with its
        /// children and components into the scene, named "name(Clone)"; other objects are copied
        /// field by field.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if (go != null)
            {
                return Engine.Instantiate(go, null);
            }
            return original.CloneObject();
        }

        /// <summary>A game object's copy placed at a position and rotation.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            GameObject go = clone as GameObject;
            if (go != null)
            {
                go.transform.localPosition = position;
                go.transform.localRotation = rotation;
            }
            return clone;
        }
    }
}
