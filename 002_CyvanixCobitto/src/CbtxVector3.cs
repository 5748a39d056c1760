/*
 * Wraps a Unity Vector3 so that only the Value field is serialized, while X, Y and Z, kept out of
 * XML, edit its components in place. The implicit conversions go both ways.
 */
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
    public class CbtxVector3
    {
        public UnityEngine.Vector3 Value;

        [XmlIgnore]
        public float X
        {
            get
            {
                return Value.x;
            }
            set
            {
                Value.x = value;
            }
        }

        [XmlIgnore]
        public float Y
        {
            get
            {
                return Value.y;
            }
            set
            {
                Value.y = value;
            }
        }

        [XmlIgnore]
        public float Z
        {
            get
            {
                return Value.z;
            }
            set
            {
                Value.z = value;
            }
        }

        /// <summary>
        /// value.Value is read directly, so converting a null wrapper throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator UnityEngine.Vector3(CbtxVector3 value)
        {
            return value.Value;
        }

        public static implicit operator CbtxVector3(UnityEngine.Vector3 value)
        {
            CbtxVector3 cbtxVector3 = new CbtxVector3();
            cbtxVector3.Value = value;
            return cbtxVector3;
        }
    }
}
