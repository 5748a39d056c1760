/*
 * Wraps a DualQuaternion, a rotation in Real plus a translation held in Dual, in a class that
 * XmlSerializer can write. Every property is XmlIgnore, so only the Value field is serialized.
 * Position and Rotation are worked out from Value on each get and rebuilt into a new Value on each
 * set. The single-axis and degree properties read the whole vector, change one part and write it
 * back, so each one-axis set rebuilds the full dual quaternion.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyvanix.Cobitto
{
    public class CbtxDualQuaternion
    {
        /// <summary>
        /// The raw properties below can assign Value.Real.x and the like in place only because
        /// Value is a field, not a property.
        /// </summary>
        public DualQuaternion Value;

        /// <summary>
        /// The raw component setters store values as given; nothing here renormalizes Real
        /// afterwards.
        /// </summary>
        [XmlIgnore]
        public float RX
        {
            get
            {
                return Value.Real.x;
            }
            set
            {
                Value.Real.x = value;
            }
        }

        [XmlIgnore]
        public float RY
        {
            get
            {
                return Value.Real.y;
            }
            set
            {
                Value.Real.y = value;
            }
        }

        [XmlIgnore]
        public float RZ
        {
            get
            {
                return Value.Real.z;
            }
            set
            {
                Value.Real.z = value;
            }
        }

        [XmlIgnore]
        public float RW
        {
            get
            {
                return Value.Real.w;
            }
            set
            {
                Value.Real.w = value;
            }
        }

        [XmlIgnore]
        public float DX
        {
            get
            {
                return Value.Dual.x;
            }
            set
            {
                Value.Dual.x = value;
            }
        }

        [XmlIgnore]
        public float DY
        {
            get
            {
                return Value.Dual.y;
            }
            set
            {
                Value.Dual.y = value;
            }
        }

        [XmlIgnore]
        public float DZ
        {
            get
            {
                return Value.Dual.z;
            }
            set
            {
                Value.Dual.z = value;
            }
        }

        [XmlIgnore]
        public float DW
        {
            get
            {
                return Value.Dual.w;
            }
            set
            {
                Value.Dual.w = value;
            }
        }
        [XmlIgnore]
        public Vector3 Position
        {
            get
            {
                // Goes through a matrix, so the result is the actual translation, not the raw Dual
                // components.
                UnityEngine.Matrix4x4 matrix;
                Helper.CreateMatrixFromDualQuaternion(ref this.Value, out matrix);
                return matrix.Translation();
            }
            set
            {
                // Keeps the current rotation in Real and rebuilds the dual part from the new
                // position.
                this.Value = DualQuaternion.CreateFromRotationPosition(this.Value.Real, value);
            }
        }


        [XmlIgnore]
        public Vector3 Rotation
        {
            get
            {
                // Returns an axis-angle vector: the unit axis from Real's x, y, z scaled by
                // 2·acos(w) radians. Real (0, 0.7071, 0, 0.7071) gives axis (0,1,0) and angle
                // 2·acos(0.7071) ≈ 1.5708, so the result is (0, 1.5708, 0). The identity rotation
                // gives (0,0,0).
                Vector3 axis;
                axis.x = this.Value.Real.x;
                axis.y = this.Value.Real.y;
                axis.z = this.Value.Real.z;

                if (axis.LengthSquared() > 0)
                {
                    axis.Normalize();
                }
                // Clamping w first keeps rounding error just outside [-1, 1] from making Math.Acos
                // return NaN.
                float angle = (float)(Math.Acos(Helper.Clamp(this.Value.Real.w, -1, 1)) * 2);
                axis *= angle;

                return axis;
            }
            set
            {
                // The vector's length is the angle and its direction is the axis, so (0, 1.5708,
                // 0) means a quarter turn about Y. A zero vector skips normalizing and gives angle
                // 0. Position is read before Value is replaced, so the translation is kept.
                float angle = value.Length();
                if (angle > 0)
                {
                    value.Normalize();
                }
                this.Value = DualQuaternion.CreateFromRotationPosition(QuaternionHelper.CreateFromAxisAngle(value, angle), this.Position);
            }

        }

        [XmlIgnore]
        public float PositionX
        {
            get
            {
                return Position.x;
            }
            set
            {
                // Each single-axis set converts to a matrix and back through the whole position.
                Vector3 position = Position;
                position.x = value;
                Position = position;
            }
        }

        [XmlIgnore]
        public float PositionY
        {
            get
            {
                return Position.y;
            }
            set
            {
                Vector3 position = Position;
                position.y = value;
                Position = position;
            }
        }

        [XmlIgnore]
        public float PositionZ
        {
            get
            {
                return Position.z;
            }
            set
            {
                Vector3 position = Position;
                position.z = value;
                Position = position;
            }
        }

        [XmlIgnore]
        public float RotationX
        {
            get
            {
                return Rotation.x;
            }
            set
            {
                // The components are parts of one axis-angle vector, not independent Euler angles.
                // After a quarter turn about Y, setting RotationX to 0.1 gives (0.1, 1.5708, 0),
                // and the setter then treats that as a single axis with angle about 1.574.
                Vector3 rotation = Rotation;
                rotation.x = value;
                Rotation = rotation;
            }
        }

        [XmlIgnore]
        public float RotationY
        {
            get
            {
                return Rotation.y;
            }
            set
            {
                Vector3 rotation = Rotation;
                rotation.y = value;
                Rotation = rotation;
            }
        }

        [XmlIgnore]
        public float RotationZ
        {
            get
            {
                return Rotation.z;
            }
            set
            {
                Vector3 rotation = Rotation;
                rotation.z = value;
                Rotation = rotation;
            }
        }

        [XmlIgnore]
        public float RotationXDegrees
        {
            get
            {
                // Same as RotationX, with the value passed through ToDegrees and ToRadians.
                return Rotation.x.ToDegrees();
            }
            set
            {
                Vector3 rotation = Rotation;
                rotation.x = value.ToRadians();
                Rotation = rotation;
            }
        }

        [XmlIgnore]
        public float RotationYDegrees
        {
            get
            {
                return Rotation.y.ToDegrees();
            }
            set
            {
                Vector3 rotation = Rotation;
                rotation.y = value.ToRadians();
                Rotation = rotation;
            }
        }

        [XmlIgnore]
        public float RotationZDegrees
        {
            get
            {
                return Rotation.z.ToDegrees();
            }
            set
            {
                Vector3 rotation = Rotation;
                rotation.z = value.ToRadians();
                Rotation = rotation;
            }
        }

        /// <summary>
        /// value.Value is read directly, so converting a null wrapper throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator DualQuaternion(CbtxDualQuaternion value)
        {
            return value.Value;
        }

        public static implicit operator CbtxDualQuaternion(DualQuaternion value)
        {
            CbtxDualQuaternion cbtxDualQuaternion = new CbtxDualQuaternion();
            cbtxDualQuaternion.Value = value;
            return cbtxDualQuaternion;
        }

        /// <summary>
        /// Prints Real on the first line and Dual on the second, formatted with the current
        /// culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0} {1} {2} {3}\n{4} {5} {6} {7}", 
                Value.Real.x, Value.Real.y, Value.Real.z, Value.Real.w,
                Value.Dual.x, Value.Dual.y, Value.Dual.z, Value.Dual.w
            );
        }
    }
}
