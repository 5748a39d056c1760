/*
 * Wraps a Unity Matrix4x4 in a class with implicit conversions both ways. M41, M42 and M43 map
 * XNA-style fourth-row names onto Unity's m30, m31 and m32. They have no XmlIgnore, so
 * XmlSerializer writes them next to Value.
 */
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// XNA を元に Unity の変数を包んだもの。
    /// 中はデータ構造を合わせた行列。
    /// </summary>
    public class CbtxMatrix
    {

        public UnityEngine.Matrix4x4 Value;


        public float M41
        {
            get
            {
                return Value.m30;
            }
            set
            {
                Value.m30 = value;
            }
        }

        public float M42
        {
            get
            {
                return Value.m31;
            }
            set
            {
                Value.m31 = value;
            }
        }

        public float M43
        {
            get
            {
                return Value.m32;
            }
            set
            {
                Value.m32 = value;
            }
        }

        public static implicit operator UnityEngine.Matrix4x4(CbtxMatrix value)
        {
            return value.Value;
        }

        public static implicit operator CbtxMatrix(UnityEngine.Matrix4x4 value)
        {
            CbtxMatrix result = new CbtxMatrix();
            result.Value = value;
            return result;
        }

        public override string ToString()
        {
            // Prints four rows of three values, from m00–m02 down to m30–m32; the fourth column is
            // left out, and the numbers use the current culture.
            return string.Format(
                "{0} {1} {2}\n{3} {4} {5}\n{6} {7} {8}\n{9} {10} {11}",
                Value.m00, Value.m01, Value.m02, Value.m10, Value.m11, Value.m12, Value.m20, Value.m21, Value.m22, Value.m30, Value.m31, Value.m32
            );
        }
    }
}
