/*
 * Wraps a Unity Vector4 so that only the Value field is serialized, while X, Y, Z and W, kept out
 * of XML, edit its components in place. The implicit conversions go both ways and create a new
 * wrapper each time.
 */
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
    public class CbtxVector4
    {
        public UnityEngine.Vector4 Value;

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

        [XmlIgnore]
        public float W
        {
            get
            {
                return Value.w;
            }
            set
            {
                Value.w = value;
            }
        }

        /// <summary>
        /// value.Value is read directly, so converting a null wrapper throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator UnityEngine.Vector4(CbtxVector4 value)
        {
            return value.Value;
        }

        public static implicit operator CbtxVector4(UnityEngine.Vector4 value)
        {
            CbtxVector4 cbtxVector4 = new CbtxVector4();
            cbtxVector4.Value = value;
            return cbtxVector4;
        }
    }
}
