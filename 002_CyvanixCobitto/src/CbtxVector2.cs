/*
 * Wraps a Unity Vector2 so that only the Value field is serialized, while X and Y, kept out of
 * XML, edit its components in place. The implicit conversions go both ways.
 */
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
    public class CbtxVector2
    {
        public UnityEngine.Vector2 Value;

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


        public static implicit operator UnityEngine.Vector2(CbtxVector2 value)
        {
            return value.Value;
        }

        /// <summary>
        /// A new wrapper is made on each conversion.
        /// </summary>
        public static implicit operator CbtxVector2(UnityEngine.Vector2 value)
        {
            CbtxVector2 cbtxVector2 = new CbtxVector2();
            cbtxVector2.Value = value;
            return cbtxVector2;
        }
    }
}
