/*
 * Wraps a Unity Quaternion in a class so that only the Value field is serialized. X, Y, Z and W
 * edit its components in place and are kept out of XML. The implicit conversions create a new
 * wrapper each time, and converting a null wrapper throws NullReferenceException.
 */
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Unity C# 拡張用のクォータニオン。
    /// Unity C# ではほとんどのプロパティを XmlIgnore で除外しているので
    /// もしそういったのが出てきたら本クラスに互換プロパティを作る。
    /// </summary>
    public class CbtxQuaternion
    {
        public UnityEngine.Quaternion Value;


        [XmlIgnore]
        public float X
        {
            get
            {
                return Value.x;
            }
            // A component setter stores the number as given and does not renormalize the
            // quaternion.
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

        public static implicit operator UnityEngine.Quaternion(CbtxQuaternion value)
        {
            return value.Value;
        }

        public static implicit operator CbtxQuaternion(UnityEngine.Quaternion value)
        {
            CbtxQuaternion quaternion = new CbtxQuaternion();
            quaternion.Value = value;
            return quaternion;
        }

    }
}
