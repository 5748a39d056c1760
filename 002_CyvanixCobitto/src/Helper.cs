/*
 * Static extension and ref/out helpers over Unity types. They cover vector, matrix and quaternion
 * arithmetic, Euler-angle extraction and quaternion rebuilding per axis order, XML attribute
 * writing and reading, and reading typed values from packed byte buffers. CreateMatrix takes its
 * sixteen values row by row, and CreateMatrixFromDualQuaternion puts its translation in the fourth
 * row, which is where Translation reads it back. Clamp on a quaternion chains several of these:
 * matrix, then Euler angles via CreateEulerAngleXYZ or CreateEulerAngleXZY, then per-axis clamp,
 * then axis rotations multiplied back in the matching order. The XML writers format numbers with
 * the invariant culture and join vector parts with commas, so the Read methods can split and parse
 * them back. The only shared state is constants and two read-only separator arrays, so the methods
 * can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Cyvanix.Cobitto
{
  public static partial class Helper
  {
    /// <summary>
    /// Float approximations of 2π, π and π/2. WrapAngle steps by TwoPi, and the quaternion Clamp
    /// compares its limits against PiOver2.
    /// </summary>
    public const float TwoPi = 6.2831855f;
    public const float Pi = 3.1415927f;
    public const float PiOver2 = 1.5707964f;

    /// <summary>
    /// Tolerance used by the gimbal-lock test in CreateEulerAngle and by the component-wise
    /// quaternion Equals.
    /// </summary>
    private const float Epsilon = 0.00001f;

    /// <summary>
    /// Reads the fourth row (m30, m31, m32), the row that CreateMatrix fills from m41..m43 and
    /// where CreateMatrixFromDualQuaternion writes its translation.
    /// </summary>
    public static Vector3 Translation(this Matrix4x4 a)
    {
      return new Vector3(a.m30, a.m31, a.m32);
    }

    /// <summary>
    /// Clamps each axis on its own, so a value can be limited on y while x and z pass through
    /// unchanged.
    /// </summary>
    public static void Clamp(ref Vector3 value, ref Vector3 min, ref Vector3 max, out Vector3 result)
    {
      result.x = Mathf.Clamp(value.x, min.x, max.x);
      result.y = Mathf.Clamp(value.y, min.y, max.y);
      result.z = Mathf.Clamp(value.z, min.z, max.z);
    }

    /// <summary>
    /// Catmull-Rom spline between b and c, with a and d shaping the tangents. At amount 0 the
    /// weights are (0,1,0,0), giving b. At amount 1 they are (0,0,1,0), giving c. At 0.5 they are
    /// (-0.0625, 0.5625, 0.5625, -0.0625), which sum to 1.
    /// </summary>
    public static void CatmullRom(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 d, float amount, out Vector3 result)
    {
      Vector3 v0, v1, v2, v3;

      var weightA = ((2f - amount) * amount - 1f) * amount * 0.5f;
      var weightB = ((3f * amount - 5f) * amount * amount + 2f) * 0.5f;
      var weightC = ((4f - 3f * amount) * amount + 1f) * amount * 0.5f;
      var weightD = (amount - 1f) * amount * amount * 0.5f;

      Multiply(ref a, weightA, out v0);
      Multiply(ref b, weightB, out v1);
      Multiply(ref c, weightC, out v2);
      Multiply(ref d, weightD, out v3);

      // v0 and v2 are reused as accumulators; this works because Add computes a + b before it
      // assigns the out value.
      Add(ref v0, ref v1, out v0);
      Add(ref v2, ref v3, out v2);
      Add(ref v0, ref v2, out result);
    }

    public static void Get(ref Vector3 a, out float resultX, out float resultY, out float resultZ)
    {
      resultX = a.x;
      resultY = a.y;
      resultZ = a.z;
    }

    /// <summary>
    /// Shifts the angle by whole turns until it lies in [-π, π]; the number of loop passes grows
    /// with the magnitude. Example: 7 becomes 7 − 6.2832 = 0.7168. Exactly ±π is returned as is.
    /// </summary>
    public static float WrapAngle(float a)
    {
      while (a < -Pi)
        a += TwoPi;

      while (a > Pi)
        a -= TwoPi;

      return a;
    }

    /// <summary>
    /// These ref/out overloads wrap Unity operators so callers such as CatmullRom can write into
    /// named locals.
    /// </summary>
    public static void Multiply(ref Vector3 a, float b, out Vector3 result)
    {
      result = a * b;
    }

    public static void Add(ref Vector3 a, ref Vector3 b, out Vector3 result)
    {
      result = a + b;
    }

    public static void Subtract(ref Vector3 a, ref Vector3 b, out Vector3 result)
    {
      result = a - b;
    }

    public static void Multiply(ref Matrix4x4 a, ref Matrix4x4 b, out Matrix4x4 result)
    {
      result = a * b;
    }

    /// <summary>
    /// Scales all sixteen elements, including the fourth row and column.
    /// CreateMatrixFromDualQuaternion relies on this to divide the whole matrix, m33 included, by
    /// the squared length.
    /// </summary>
    public static void Multiply(ref Matrix4x4 a, float b, out Matrix4x4 result)
    {
      result.m00 = a.m00 * b;
      result.m01 = a.m01 * b;
      result.m02 = a.m02 * b;
      result.m03 = a.m03 * b;
      result.m10 = a.m10 * b;
      result.m11 = a.m11 * b;
      result.m12 = a.m12 * b;
      result.m13 = a.m13 * b;
      result.m20 = a.m20 * b;
      result.m21 = a.m21 * b;
      result.m22 = a.m22 * b;
      result.m23 = a.m23 * b;
      result.m30 = a.m30 * b;
      result.m31 = a.m31 * b;
      result.m32 = a.m32 * b;
      result.m33 = a.m33 * b;
    }

    /// <summary>
    /// Unity's product: the right operand b acts on a vector first, then a.
    /// </summary>
    public static void Multiply(ref Quaternion a, ref Quaternion b, out Quaternion result)
    {
      result = a * b;
    }

    public static void Set(byte r, byte g, byte b, byte a, out Color32 result)
    {
      result.r = r;
      result.g = g;
      result.b = b;
      result.a = a;
    }

    /// <summary>
    /// Skips the square root; (1,2,2) against the origin gives 9, not 3.
    /// </summary>
    public static void DistanceSquared(ref Vector3 a, ref Vector3 b, out float result)
    {
      var dx = a.x - b.x;
      var dy = a.y - b.y;
      var dz = a.z - b.z;
      result = (dx * dx) + (dy * dy) + (dz * dz);
    }

    public static void Slerp(ref Quaternion a, ref Quaternion b, float amount, out Quaternion result)
    {
      result = Quaternion.Slerp(a, b, amount);
    }

    /// <summary>
    /// Mathf.Lerp clamps amount to [0,1], so this never extrapolates: Lerp(2, 4, 1.5) returns 4.
    /// Vector3.Lerp and Quaternion.Slerp above clamp the same way.
    /// </summary>
    public static float Lerp(float a, float b, float amount)
    {
      return Mathf.Lerp(a, b, amount);
    }

    public static void Lerp(ref Vector3 a, ref Vector3 b, float amount, out Vector3 result)
    {
      result = Vector3.Lerp(a, b, amount);
    }

    /// <summary>
    /// Negating every component gives the same rotation on the opposite hemisphere; Regularize uses
    /// this.
    /// </summary>
    public static void Negate(ref Quaternion a, out Quaternion result)
    {
      result = new Quaternion(-a.x, -a.y, -a.z, -a.w);
    }

    /// <summary>
    /// Used by three of the Euler extractors to flip the sign of all three angles at once.
    /// </summary>
    public static void Negate(ref Vector3 a, out Vector3 result)
    {
      result = new Vector3(-a.x, -a.y, -a.z);
    }

    /// <summary>
    /// Scales in place to unit length. There is no zero-length guard, so an all-zero quaternion
    /// yields 0 × infinity, which is NaN, in every component.
    /// </summary>
    public static void Normalize(ref Quaternion a)
    {
      var invLength = 1f / (Mathf.Sqrt((a.x * a.x) + (a.y * a.y) + (a.z * a.z) + (a.w * a.w)));
      a.x = a.x * invLength;
      a.y = a.y * invLength;
      a.z = a.z * invLength;
      a.w = a.w * invLength;
    }

    /// <summary>
    /// Conjugate divided by squared length, which also works for non-unit input: (0,0,0,2) has
    /// length² 4 and gives (0,0,0,0.5).
    /// </summary>
    public static void Inverse(ref Quaternion a, out Quaternion result)
    {
      var invLengthSquared = 1f / ((a.x * a.x) + (a.y * a.y) + (a.z * a.z) + (a.w * a.w));

      result = new Quaternion(-a.x * invLengthSquared, -a.y * invLengthSquared, -a.z * invLengthSquared, a.w * invLengthSquared);
    }

    /// <summary>
    /// Extension on float: Pi.ToDegrees() is about 180. The conversion uses Math.PI rather than the
    /// Pi constant.
    /// </summary>
    public static float ToDegrees(this float radians)
    {
      return radians * (180f / (float)Math.PI);
    }

    public static float ToRadians(this float degrees)
    {
      return degrees * ((float)Math.PI / 180f);
    }

    public static void Dot(ref Vector3 a, ref Vector3 b, out float result)
    {
      result = Vector3.Dot(a, b);
    }

    public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result)
    {
      result = Vector3.Cross(a, b);
    }

    public static void Dot(ref Quaternion a, ref Quaternion b, out float result)
    {
      result = Quaternion.Dot(a, b);
    }

    /// <summary>
    /// The parameters use 1-based row/column names, and each maps to Unity's 0-based field: m11
    /// goes to m00, and m41..m43 go to the bottom row m30..m32.
    /// </summary>
    public static Matrix4x4 CreateMatrix(
      float m11, float m12, float m13, float m14,
      float m21, float m22, float m23, float m24,
      float m31, float m32, float m33, float m34,
      float m41, float m42, float m43, float m44)
    {
      return new Matrix4x4
      {
        m00 = m11,
        m01 = m12,
        m02 = m13,
        m03 = m14,
        m10 = m21,
        m11 = m22,
        m12 = m23,
        m13 = m24,
        m20 = m31,
        m21 = m32,
        m22 = m33,
        m23 = m34,
        m30 = m41,
        m31 = m42,
        m32 = m43,
        m33 = m44
      };
    }

    /// <summary>
    /// Chooses the seven matrix elements for this axis order and routes the outputs a, b, c to x,
    /// y, z. y is the −asin middle angle from m02, x is atan2(m12, m22) and z is atan2(m01, m00).
    /// The identity matrix gives (0,0,0). XYZ, YZX and ZXY each pass one negated element as v5,
    /// which is used only in the gimbal branch.
    /// </summary>
    public static void CreateEulerAngleXYZ(ref Matrix4x4 value, out Vector3 result)
    {
      CreateEulerAngle(
        value.m01, value.m00, value.m02, value.m12, value.m22, -value.m10, value.m11,
        out result.x, out result.y, out result.z);
    }

    /// <summary>
    /// Here z is the asin middle angle, taken from m01. This variant, YXZ and ZYX negate the whole
    /// result afterwards instead of passing a negated element.
    /// </summary>
    public static void CreateEulerAngleXZY(ref Matrix4x4 value, out Vector3 result)
    {
      CreateEulerAngle(
        value.m02, value.m00, value.m01, value.m21, value.m11, value.m20, value.m22,
        out result.x, out result.z, out result.y);
      Negate(ref result, out result);
    }

    public static void CreateEulerAngleYXZ(ref Matrix4x4 value, out Vector3 result)
    {
      CreateEulerAngle(
        value.m10, value.m11, value.m12, value.m02, value.m22, value.m01, value.m00,
        out result.y, out result.x, out result.z);
      Negate(ref result, out result);
    }

    public static void CreateEulerAngleYZX(ref Matrix4x4 value, out Vector3 result)
    {
      CreateEulerAngle(
        value.m12, value.m11, value.m10, value.m20, value.m00, -value.m21, value.m22,
        out result.y, out result.z, out result.x);
    }

    public static void CreateEulerAngleZXY(ref Matrix4x4 value, out Vector3 result)
    {
      CreateEulerAngle(
        value.m20, value.m22, value.m21, value.m01, value.m11, -value.m02, value.m00,
        out result.z, out result.x, out result.y);
    }

    public static void CreateEulerAngleZYX(ref Matrix4x4 value, out Vector3 result)
    {
      CreateEulerAngle(
        value.m21, value.m22, value.m20, value.m10, value.m00, value.m12, value.m11,
        out result.z, out result.y, out result.x);
      Negate(ref result, out result);
    }

    /// <summary>
    /// Shared core of the six extractors. b = −asin(v2) lies in [−π/2, π/2]; the clamp keeps float
    /// drift just past ±1 from turning Asin into NaN. Example: v2 = 0.5 gives b ≈ −0.5236.
    /// </summary>
    static void CreateEulerAngle(
      float v0, float v1, float v2, float v3, float v4, float v5, float v6,
      out float a, out float b, out float c)
    {
      b = -(float)Math.Asin(Clamp(v2, -1f, 1f));
      var cos = (float)Math.Cos(b);
      // When cos(b) is near zero the first and third axes line up and cannot be separated. In that
      // case a is forced to 0, and c takes the whole remaining rotation from v5 and v6.
      if (Math.Abs(cos) < Epsilon)
      {
        c = (float)Math.Atan2(v5, v6);
        a = 0f;
      }
      else
      {
        // In the regular case, atan2 returns each outer angle in (−π, π].
        c = (float)Math.Atan2(v0, v1);
        a = (float)Math.Atan2(v3, v4);
      }
    }

    /// <summary>
    /// Replaces the first image with the same Name in place, keeping its position, or appends the
    /// image if none matches. Later duplicates are left untouched.
    /// </summary>
    public static void Merge(this ObservableCollection<Image> images, Image value)
    {
      int index = images.FindIndex(value.Name);
      if(0 <= index)
        images[index] = value;
      else
        images.Add(value);
    }

    /// <summary>
    /// Linear scan with ordinal == on Name; it returns the first match or null.
    /// </summary>
    public static Image Find(this ObservableCollection<Image> images, string name)
    {
      for (var i = 0; i < images.Count; i++)
      {
        if(images[i].Name == name) return images[i];
      }
      return null;
    }

    public static int FindIndex(this ObservableCollection<Image> images, string name)
    {
      for (var i = 0; i < images.Count; i++)
      {
        if(images[i].Name == name) return i;
      }
      return -1;
    }

    /// <summary>
    /// Looks up one fixed image name, returning −1 when it is absent.
    /// </summary>
    public static int FindThumbnailIndex(this ObservableCollection<Image> images)
    {
      return images.FindIndex("{images}/thumbnail");
    }

    /// <summary>
    /// Normalises x into [0,1] between min and max, then applies 6x⁵ − 15x⁴ + 10x³. Its first and
    /// second derivatives are zero at both ends. Example: min 0, max 10, x 5 gives t = 0.5, and
    /// 0.125 × (0.5 × (3 − 15) + 10) = 0.5.
    /// </summary>
    public static float SmoothStep2(float min, float max, float x)
    {
      x = Clamp((x - min) / (max - min), 0.0f, 1.0f);
      return x * x * x * (x * (6 * x - 15) + 10);
    }

    /// <summary>
    /// Copies the by-value arguments so they can be passed to the ref overload.
    /// </summary>
    public static Matrix4x4 CreatePointLightShadow(Vector3 lightPosition, Plane plane)
    {
      Matrix4x4 value;
      CreatePointLightShadow(ref lightPosition, ref plane, out value);
      return value;
    }

    /// <summary>
    /// Planar shadow projection for row vectors, p' = p·M. It maps p = (x,y,z,1) to NdotL·p −
    /// (p·(n,d))·(L,1). Example: plane y = 0, light (0,10,0), point (1,5,0). That gives (10,0,0,5),
    /// which after dividing by w is (2,0,0), where the ray from the light through the point meets
    /// the plane.
    /// </summary>
    public static void CreatePointLightShadow(ref Vector3 lightPosition, ref Plane plane, out Matrix4x4 result)
    {
      // GetDistanceToPoint returns dot(normal, light) + distance, the signed height of the light
      // above the plane.
      var NdotL = Distance(ref plane, ref lightPosition);
      float nx, ny, nz;
      var normal = plane.normal;
      Get(ref normal, out nx, out ny, out nz);
      var d = plane.distance;
      float lx, ly, lz;
      Get(ref lightPosition, out lx, out ly, out lz);
      result = CreateMatrix(
        NdotL - nx * lx, -nx * ly, -nx * lz, -nx,
        -ny * lx, NdotL - ny * ly, -ny * lz, -ny,
        -nz * lx, -nz * ly, NdotL - nz * lz, -nz,
        -d * lx, -d * ly, -d * lz, NdotL - d);
    }

    /// <summary>
    /// Tries Default names first and falls back to Alternative only when no Default matches. A null
    /// list returns null; no match returns null.
    /// </summary>
    public static Bone FindBone(this List<Bone> bones, Names names)
    {
      if(bones == null) return null;
      var index = bones.FindIndex(item => item.Names.Default == names.Default);
      if(index < 0)
        index = bones.FindIndex(item => item.Names.Alternative == names.Alternative);
      if(index < 0)
        return null;
      return bones[index];
    }

    /// <summary>
    /// Matches only on Names.Default; Alternative is not consulted.
    /// </summary>
    public static Bone FindBone(this List<Bone> bones, string name)
    {
      if(bones == null) return null;
      var index = bones.FindIndex(item => item.Names.Default == name);
      if(index < 0)
        return null;
      return bones[index];
    }

    /// <summary>
    /// bool.ToString would give "True"/"False"; this returns the lower-case forms. bool.Parse in
    /// the readers accepts either.
    /// </summary>
    public static string ToLowerString(this bool value)
    {
      if(value) return "true";
      return "false";
    }

    /// <summary>
    /// Creates a new Morph for each element. Names, Style and Weight are assigned as they are; only
    /// Vertices gets a fresh list, through the MorphVertex overload below.
    /// </summary>
    public static List<Morph> Clone(this List<Morph> value)
    {
      return value.Select(c =>
        new Morph
      {
        Names = c.Names,
        Style = c.Style,
        Weight = c.Weight,
        Vertices = c.Vertices.Clone()
      }).ToList();
    }

    /// <summary>
    /// Creates new MorphVertex objects with the same Index and Position, in the same order.
    /// </summary>
    public static List<MorphVertex> Clone(this List<MorphVertex> value)
    {
      return value.Select(c =>
        new MorphVertex
      {
        Index = c.Index,
        Position = c.Position
      }).ToList();
    }

    /// <summary>
    /// Lower-cases ToString and removes spaces; a flags enum printing "Left, Right" becomes
    /// "left,right".
    /// </summary>
    public static string ToCsv<T>(this T value) where T : struct
    {
      return value.ToString().ToLower().Replace(" ", "");
    }

    /// <summary>
    /// Plain comma join with no quoting or escaping. An empty list gives "". A null item appends
    /// nothing, so ["a", null, "b"] gives "a,,b".
    /// </summary>
    public static string ToCsv(this List<string> value)
    {
      var builder = new StringBuilder();
      if(0 < value.Count)
        builder.Append(value[0]);
      for(var i = 1; i < value.Count; i += 1)
      {
        builder.Append(',');
        builder.Append(value[i]);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Encoding is delegated to Csv.EncodeCsvLine with its flag set to true.
    /// </summary>
    public static string ToTrimmedCsv(this List<string> value)
    {
      return Csv.EncodeCsvLine(value, true);
    }

    /// <summary>
    /// Drops null and empty items before a plain comma join, so ["a", "", "b"] gives "a,b". Commas
    /// inside items are not escaped.
    /// </summary>
    public static string ToTrimmedCsvRaw(this List<string> value)
    {
      var list = value.Where(item => !string.IsNullOrEmpty(item)).ToList();
      var builder = new StringBuilder();
      if(0 < list.Count)
        builder.Append(list[0]);
      for(var i = 1; i < list.Count; i += 1)
      {
        builder.Append(',');
        builder.Append(list[i]);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Builds a new collection of note.Clone() results in the same order, so edits to the copy do
    /// not touch the source notes.
    /// </summary>
    public static ObservableCollection<AnimationNote> Clone(this ObservableCollection<AnimationNote> value)
    {
      var dest = new ObservableCollection<AnimationNote>();
      foreach(var note in value)
      {
        dest.Add(note.Clone());
      }
      return dest;
    }

    /// <summary>
    /// Signed: positive on the side the plane normal points to.
    /// </summary>
    public static float Distance(ref Plane plane, ref Vector3 point)
    {
      return plane.GetDistanceToPoint(point);
    }

    public static float Clamp(float value, float min, float max)
    {
      return Mathf.Clamp(value, min, max);
    }

    /// <summary>
    /// Applies Max before Min, so when min &gt; max the result is always max.
    /// </summary>
    public static Int32 Clamp(Int32 value, Int32 min, Int32 max)
    {
      return Math.Min(Math.Max(value, min), max);
    }

    /// <summary>
    /// angle = 2·acos(w), in [0, 2π], with w clamped so slight drift does not give NaN. The axis is
    /// normalised only when it is non-zero, so the identity gives angle 0 and a zero axis. Example:
    /// (0, 0.7071, 0, 0.7071) gives angle π/2 about (0,1,0).
    /// </summary>
    public static void GetAxisAngle(ref Quaternion value, out Vector3 axis, out float angle)
    {
      angle = (float)Math.Acos(Clamp(value.w, -1f, 1f)) * 2;
      axis = new Vector3(value.x, value.y, value.z);

      if (0 < Helper.LengthSquared(axis))
      {
        axis.Normalize();
      }
    }

    /// <summary>
    /// Builds the rotation from Real (p0..p3 = w,x,y,z) scaled by its squared length, then divides
    /// everything by that length so a non-unit Real still gives a pure rotation, with m33 = 1. The
    /// translation goes into the fourth row. Example: Real identity and Dual (tx/2, ty/2, tz/2, 0)
    /// give bottom row (tx, ty, tz), which Translation reads back.
    /// </summary>
    public static void CreateMatrixFromDualQuaternion(ref DualQuaternion value, out Matrix4x4 result)
    {
      var lengthSquared = Helper.LengthSquared(value.Real);
      var invLengthSquared = 1f / lengthSquared;
      var p0 = value.Real.w;
      var p1 = value.Real.x;
      var p2 = value.Real.y;
      var p3 = value.Real.z;
      var p5 = value.Dual.w;
      var p6 = value.Dual.x;
      var p7 = value.Dual.y;
      var p8 = value.Dual.z;
      // f2..f5 are doubled components and f6..f14 their pairwise products; each matrix term is one
      // of these sums.
      var f2 = p0 + p0;
      var f3 = p1 + p1;
      var f4 = p2 + p2;
      var f5 = p3 + p3;
      var f6 = p1 * f3;
      var f7 = p2 * f4;
      var f8 = p3 * f5;
      var f9 = p0 * f3;
      var f10 = p0 * f4;
      var f11 = p0 * f5;
      var f12 = p1 * f4;
      var f13 = p1 * f5;
      var f14 = p2 * f5;
      result = CreateMatrix(
        lengthSquared - f7 - f8, f12 + f11, f13 - f10, 0.0f,
        f12 - f11, lengthSquared - f6 - f8, f14 + f9, 0.0f,
        f13 + f10, f14 - f9, lengthSquared - f6 - f7, 0.0f,
        -p5 * f3 + f2 * p6 - p7 * f5 + f4 * p8, -p5 * f4 + p6 * f5 - f3 * p8 + f2 * p7, -p5 * f5 + f3 * p7 + f2 * p8 - p6 * f4, lengthSquared);
      Multiply(ref result, invLengthSquared, out result);
    }

    /// <summary>
    /// Adds the element as the document root; XmlDocument accepts only one document element.
    /// </summary>
    public static System.Xml.XmlElement AppendChild(this System.Xml.XmlDocument document, string name)
    {
      var node = document.CreateElement(name);
      document.AppendChild(node);
      return node;
    }

    /// <summary>
    /// Uses OwnerDocument to create the child. For an XmlDocument that property is null, so the
    /// overload above, chosen when the static type is XmlDocument, handles that case.
    /// </summary>
    public static System.Xml.XmlElement AppendChild(this System.Xml.XmlNode node, string name)
    {
      var child = node.OwnerDocument.CreateElement(name);
      node.AppendChild(child);
      return child;
    }

    /// <summary>
    /// A null value writes no attribute and returns null; otherwise the non-nullable overload runs.
    /// </summary>
    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, bool? value)
    {
      if(!value.HasValue)
        return null;
      return node.AppendAttribute(name, value.Value);
    }

    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, bool value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      // bool.ToString with a provider still writes "True"/"False"; ReadBoolean's bool.Parse
      // accepts them regardless of case.
      a.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      node.Attributes.Append(a);
      return a;
    }

    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, int? value)
    {
      if(!value.HasValue)
        return null;
      return node.AppendAttribute(name, value.Value);
    }

    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, int value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      node.Attributes.Append(a);
      return a;
    }

    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, long value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      node.Attributes.Append(a);
      return a;
    }

    /// <summary>
    /// The invariant culture keeps the decimal point as '.', so ReadSingle parses the value the
    /// same way on any machine locale.
    /// </summary>
    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, float value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      node.Attributes.Append(a);
      return a;
    }

    /// <summary>
    /// Null writes nothing and returns null; an empty string is written as an empty attribute.
    /// </summary>
    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, string value)
    {
      if(value == null) return null;
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = value;
      node.Attributes.Append(a);
      return a;
    }

    /// <summary>
    /// Written as "x,y,z", for example (1, 2.5, −3) as "1,2.5,-3", which ReadVector3 splits on
    /// commas.
    /// </summary>
    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, Vector3 value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0},{1},{2}", value.x, value.y, value.z);
      node.Attributes.Append(a);
      return a;
    }

    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, Vector4 value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0},{1},{2},{3}", value.x, value.y, value.z, value.w);
      node.Attributes.Append(a);
      return a;
    }

    /// <summary>
    /// Eight values: Real x,y,z,w then Dual x,y,z,w. ReadDualQuaternion(node, name) parses them in
    /// the same order.
    /// </summary>
    public static System.Xml.XmlAttribute AppendAttribute(this System.Xml.XmlElement node, string name, DualQuaternion value)
    {
      var a = node.OwnerDocument.CreateAttribute(name);
      a.Value = string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0},{1},{2},{3},{4},{5},{6},{7}",
        value.Real.x, value.Real.y, value.Real.z, value.Real.w,
        value.Dual.x, value.Dual.y, value.Dual.z, value.Dual.w);
      node.Attributes.Append(a);
      return a;
    }

    /// <summary>
    /// Writes the value as element text with a Type attribute, not as an attribute, so the
    /// attribute-based ReadDualQuaternion does not read this form.
    /// </summary>
    public static System.Xml.XmlElement AppendProperty(this System.Xml.XmlElement node, string name, DualQuaternion value)
    {
      var a = node.OwnerDocument.CreateElement(name);
      a.AppendAttribute("Type", "DualQuaternion");
      a.InnerText = string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0},{1},{2},{3},{4},{5},{6},{7}",
        value.Real.x, value.Real.y, value.Real.z, value.Real.w,
        value.Dual.x, value.Dual.y, value.Dual.z, value.Dual.w);
      node.AppendChild(a);
      return a;
    }

    /// <summary>
    /// GetElementsByTagName searches all descendants in document order, not only direct children,
    /// and the first hit is returned.
    /// </summary>
    public static System.Xml.XmlElement Get(this System.Xml.XmlElement node, string name)
    {
      var list = node.GetElementsByTagName(name);
      if(0 < list.Count)
        return (System.Xml.XmlElement)list[0];
      return null;
    }

    public static string ReadString(this System.Xml.XmlElement node, string name)
    {
      var a = node.Attributes[name];
      if(a == null) return null;
      return a.Value;
    }

    /// <summary>
    /// Returns null when the attribute is absent; splitting is done by Csv.DecodeCsvLine.
    /// </summary>
    public static List<string> ReadStringsFromCsv(this System.Xml.XmlElement node, string name)
    {
      var s = node.ReadString(name);
      if(s == null)
        return null;
      return Csv.DecodeCsvLine(s);
    }

    /// <summary>
    /// An absent attribute and an unparseable value are handled alike: parse exceptions are
    /// swallowed. Either way the result is a fresh Guid when createNewGuid is set, otherwise
    /// Guid.Empty.
    /// </summary>
    public static Guid ReadGuid(this System.Xml.XmlElement node, string name, bool createNewGuid = false)
    {
      var a = node.Attributes[name];
      if(a == null)
      {
        if (createNewGuid)
        {
          return Guid.NewGuid();
        }
        return Guid.Empty;
      }

      var value = a.Value;
      try
      {
        return new Guid(value);
      }
      catch { }

      if (createNewGuid)
      {
        return Guid.NewGuid();
      }
      return Guid.Empty;
    }

    /// <summary>
    /// Only a missing attribute falls back to defaultVersion; malformed text throws from the
    /// Version constructor.
    /// </summary>
    public static Version ReadVersion(this System.Xml.XmlElement node, string name, Version defaultVersion)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultVersion;
      var value = a.Value;
      return new Version(value);
    }

    /// <summary>
    /// The attribute holds a tick count as a long. An absent attribute gives DateTime.MinValue.
    /// </summary>
    public static DateTime ReadDateTime(this System.Xml.XmlElement node, string name)
    {
      var a = node.Attributes[name];
      if(a == null) return DateTime.MinValue;
      return new DateTime(long.Parse(a.Value));
    }

    /// <summary>
    /// Null means absent. Any text other than a case-insensitive true or false throws
    /// FormatException.
    /// </summary>
    public static bool? ReadBoolean(this System.Xml.XmlElement node, string name)
    {
      var a = node.Attributes[name];
      if(a == null) return null;
      var value = a.Value;
      return bool.Parse(value);
    }

    public static bool ReadBoolean(this System.Xml.XmlElement node, string name, bool defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      return bool.Parse(value);
    }

    public static float ReadSingle(this System.Xml.XmlElement node, string name, float defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parses a short but returns int; values outside −32768..32767 throw OverflowException. The
    /// integer readers use the current culture, unlike the float readers.
    /// </summary>
    public static int ReadInt16(this System.Xml.XmlElement node, string name, short defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      return short.Parse(value);
    }

    public static int? ReadInt32(this System.Xml.XmlElement node, string name)
    {
      var a = node.Attributes[name];
      if(a == null) return null;
      var value = a.Value;
      return int.Parse(value);
    }

    public static int ReadInt32(this System.Xml.XmlElement node, string name, int defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      return int.Parse(value);
    }

    /// <summary>
    /// The int default is widened to long.
    /// </summary>
    public static long ReadInt64(this System.Xml.XmlElement node, string name, int defaultValue = 0)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      return long.Parse(value);
    }

    public static byte ReadByte(this System.Xml.XmlElement node, string name, byte defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      return byte.Parse(value);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and also accepts numeric text. A T that is a struct but
    /// not an enum throws ArgumentException.
    /// </summary>
    public static T Read<T>(this System.Xml.XmlElement node, string name, T defaultValue) where T : struct
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      return (T)Enum.Parse(typeof(T), a.Value);
    }

    /// <summary>
    /// Comma separates the parts of every vector; 'x' is accepted only by ReadVector2, as in
    /// "640x480".
    /// </summary>
    private static readonly char[] separator = {','};
    private static readonly char[] alternativeSeparator = {'x'};

    /// <summary>
    /// Splits on commas if the value has any, otherwise on 'x', so "640x480" gives (640, 480). A
    /// single number has no values[1] and throws IndexOutOfRangeException.
    /// </summary>
    public static Vector2 ReadVector2(this System.Xml.XmlElement node, string name, Vector2 defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      var values = value.Contains(',') ?
        value.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries) :
        value.Split(alternativeSeparator, 2, StringSplitOptions.RemoveEmptyEntries);
      var culture = System.Globalization.CultureInfo.InvariantCulture;
      return new Vector2(float.Parse(values[0], culture), float.Parse(values[1], culture));
    }

    public static Vector3 ReadVector3(this System.Xml.XmlElement node, string name, Vector3 defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      // With a split count of 3, anything after the third comma stays in the last piece: "1,2,3,4"
      // leaves "3,4" in values[2], and float.Parse throws.
      var values = value.Split(separator, 3, StringSplitOptions.RemoveEmptyEntries);
      var culture = System.Globalization.CultureInfo.InvariantCulture;
      return new Vector3(float.Parse(values[0], culture), float.Parse(values[1], culture), float.Parse(values[2], culture));
    }

    public static Vector4 ReadVector4(this System.Xml.XmlElement node, string name, Vector4 defaultValue)
    {
      var a = node.Attributes[name];
      if(a == null) return defaultValue;
      var value = a.Value;
      var values = value.Split(separator, 4, StringSplitOptions.RemoveEmptyEntries);
      var culture = System.Globalization.CultureInfo.InvariantCulture;
      return new Vector4(float.Parse(values[0], culture), float.Parse(values[1], culture), float.Parse(values[2], culture), float.Parse(values[3], culture));
    }

    /// <summary>
    /// An absent attribute yields DualQuaternion.Identity, whereas the byte-buffer reader returns
    /// default.
    /// </summary>
    public static DualQuaternion ReadDualQuaternion(this System.Xml.XmlElement node, string name)
    {
      var a = node.Attributes[name];
      if(a == null) return DualQuaternion.Identity;
      var value = a.Value;
      var values = value.Split(separator, 8, StringSplitOptions.RemoveEmptyEntries);
      var culture = System.Globalization.CultureInfo.InvariantCulture;
      return new DualQuaternion(float.Parse(values[0], culture), float.Parse(values[1], culture), float.Parse(values[2], culture), float.Parse(values[3], culture),
                                float.Parse(values[4], culture), float.Parse(values[5], culture), float.Parse(values[6], culture), float.Parse(values[7], culture));
    }

    /// <summary>
    /// Both Semantic and SemanticIndex must match; index 0 is assumed when none is passed. No match
    /// returns null.
    /// </summary>
    public static Layout Find(this List<Layout> layouts, string semantic, Int32 semanticIndex = 0)
    {
      for(var i = 0; i < layouts.Count; i += 1)
      {
        var layout = layouts[i];
        if(layout.Semantic == semantic && layout.SemanticIndex == semanticIndex)
          return layout;
      }
      return null;
    }

    /// <summary>
    /// The element offset is Offset + Stride × index: Offset 12, Stride 32, index 2 reads bytes
    /// 76..87 as three floats. BitConverter uses the machine's byte order. A null layout makes a
    /// missing attribute read as zero.
    /// </summary>
    public static Vector3 ReadVector3(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return Vector3Helper.Zero;
      var offset = layout.Offset + layout.Stride * index;
      return new Vector3(
        BitConverter.ToSingle(buffer, offset + 0),
        BitConverter.ToSingle(buffer, offset + 4),
        BitConverter.ToSingle(buffer, offset + 8));
    }

    public static Vector2 ReadVector2(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return Vector2Helper.Zero;
      var offset = layout.Offset + layout.Stride * index;
      return new Vector2(
        BitConverter.ToSingle(buffer, offset + 0),
        BitConverter.ToSingle(buffer, offset + 4));
    }

    /// <summary>
    /// Four 16-bit values at 2-byte steps, eight bytes in all; a null layout gives all zeros.
    /// </summary>
    public static Short4 ReadShort4(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return default(Short4);
      var offset = layout.Offset + layout.Stride * index;
      return new Short4(
        BitConverter.ToInt16(buffer, offset + 0),
        BitConverter.ToInt16(buffer, offset + 2),
        BitConverter.ToInt16(buffer, offset + 4),
        BitConverter.ToInt16(buffer, offset + 6));
    }

    public static short ReadInt16(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return 0;
      var offset = layout.Offset + layout.Stride * index;
      return BitConverter.ToInt16(buffer, offset + 0);
    }

    public static int ReadInt32(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return 0;
      var offset = layout.Offset + layout.Stride * index;
      return BitConverter.ToInt32(buffer, offset + 0);
    }

    public static float ReadSingle(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return 0f;
      var offset = layout.Offset + layout.Stride * index;
      return BitConverter.ToSingle(buffer, offset + 0);
    }

    /// <summary>
    /// Takes four single bytes, not multi-byte numbers; a null layout returns null rather than a
    /// default.
    /// </summary>
    public static SingleCurve ReadSingleCurve(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return null;
      var offset = layout.Offset + layout.Stride * index;
      return new SingleCurve(
        buffer[offset + 0],
        buffer[offset + 1],
        buffer[offset + 2],
        buffer[offset + 3]);
    }

    /// <summary>
    /// Eight consecutive floats, 32 bytes. A null layout gives default(DualQuaternion), all zeros,
    /// not the identity.
    /// </summary>
    public static DualQuaternion ReadDualQuaternion(this byte[] buffer, Layout layout, int index)
    {
      if(layout == null)
        return default(DualQuaternion);
      var offset = layout.Offset + layout.Stride * index;
      return new DualQuaternion(
        BitConverter.ToSingle(buffer, offset + 0),
        BitConverter.ToSingle(buffer, offset + 4),
        BitConverter.ToSingle(buffer, offset + 8),
        BitConverter.ToSingle(buffer, offset + 12),
        BitConverter.ToSingle(buffer, offset + 16),
        BitConverter.ToSingle(buffer, offset + 20),
        BitConverter.ToSingle(buffer, offset + 24),
        BitConverter.ToSingle(buffer, offset + 28));
    }

    /// <summary>
    /// A negative ParentIndex marks a root, which gets the identity. Otherwise ParentIndex indexes
    /// into bones and the parent computes its own inverse world rotation.
    /// </summary>
    public static void GetParentInverseWorldRotation(this Bone bone, List<Bone> bones, out Quaternion result)
    {
      if(bone.ParentIndex < 0)
        result = QuaternionHelper.Identity;
      else
        bones[bone.ParentIndex].GetInverseWorldRotation(out result);
    }

    /// <summary>
    /// A root's bind pose is returned unchanged. For other bones, the parent's
    /// InverseBindPose.Value is the left operand and the bone's BindPose the right one in
    /// DualQuaternion.Multiply.
    /// </summary>
    public static DualQuaternion LocalBindPose(this List<Bone> bones, Bone bone)
    {
      var b = bone.BindPose;
      if(bone.ParentIndex < 0)
        return b;
      DualQuaternion result;
      DualQuaternion.Multiply(
        ref bones[bone.ParentIndex].InverseBindPose.Value,
        ref b,
        out result);
      return result;
    }

    /// <summary>
    /// True only for 0 ≤ index &lt; Count; an empty list is false for every index.
    /// </summary>
    public static bool HasInRange<T>(this List<T> list, int index)
    {
      return index >= 0 && index < list.Count;
    }

    /// <summary>
    /// acos of the clamped dot product, in [0, π], which is the true angle only for unit vectors.
    /// (1,0,0) and (0,1,0) give π/2, but (2,0,0) and (1,0,0) have dot 2, clamped to 1, giving 0.
    /// </summary>
    public static float Angle(Vector3 a, Vector3 b)
    {
      float dot;
      Dot(ref a, ref b, out dot);
      return (float)Math.Acos(Clamp(dot, -1f, 1f));
    }

    /// <summary>
    /// Component-wise within Epsilon, so q and −q compare unequal although they rotate alike.
    /// </summary>
    public static bool Equals(ref Quaternion a, ref Quaternion b)
    {
      return Math.Abs(a.x - b.x) < Epsilon && Math.Abs(a.y - b.y) < Epsilon && Math.Abs(a.z - b.z) < Epsilon && Math.Abs(a.w - b.w) < Epsilon;
    }

    /// <summary>
    /// Applies the scalar WrapAngle to each component independently.
    /// </summary>
    static void WrapAngle(ref Vector3 value, out Vector3 result)
    {
      float x, y, z;
      Get(ref value, out x, out y, out z);
      result = new Vector3(WrapAngle(x), WrapAngle(y), WrapAngle(z));
    }

    /// <summary>
    /// The right-most factor acts on a vector first, so this rotates about X, then Y, then Z. It is
    /// the same product the XYZ branch of the quaternion Clamp rebuilds.
    /// </summary>
    public static void CreateRotationXYZ_(ref Vector3 angles, out Quaternion result)
    {
      float x, y, z;
      Get(ref angles, out x, out y, out z);
      result =
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitZ, z) *
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitY, y) *
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitX, x);
    }

    /// <summary>
    /// Y·X·Z product: Z acts first, then X, then Y, matching the name order.
    /// </summary>
    public static void CreateRotationZXY(ref Vector3 angles, out Quaternion result)
    {
      float x, y, z;
      Get(ref angles, out x, out y, out z);
      result =
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitY, y) *
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitX, x) *
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitZ, z);
    }

    /// <summary>
    /// X·Z·Y product: Y acts first, then Z, then X.
    /// </summary>
    public static void CreateRotationYZX(ref Vector3 angles, out Quaternion result)
    {
      float x, y, z;
      Get(ref angles, out x, out y, out z);
      result =
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitX, x) *
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitZ, z) *
        QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitY, y);
    }

    /// <summary>
    /// Closed form of the Z·Y·X product of half-angle axis rotations, avoiding three quaternion
    /// multiplications.
    /// </summary>
    public static void CreateRotationXYZ(ref Vector3 angles, out Quaternion result)
    {
      float x, y, z;
      Get(ref angles, out x, out y, out z);
      x *= 0.5f;
      y *= 0.5f;
      z *= 0.5f;
      var sinx = (float)Math.Sin(x);
      var cosx = (float)Math.Cos(x);
      var siny = (float)Math.Sin(y);
      var cosy = (float)Math.Cos(y);
      var sinz = (float)Math.Sin(z);
      var cosz = (float)Math.Cos(z);
      // xw, xx, xy and xz are the x, y, z and w of the Z·Y partial product; the Quaternion below
      // multiplies that by the X half-angle rotation.
      var xw = -sinz * siny;
      var xx = cosz * siny;
      var xy = sinz * cosy;
      var xz = cosz * cosy;
      result = new Quaternion(
        (xz * sinx) + (xw * cosx),
        (xx * cosx) + (xy * sinx),
        (xy * cosx) - (xx * sinx),
        (xz * cosx) - (xw * sinx));
    }

    /// <summary>
    /// Picks a decomposition from the limits, clamps per axis, then rebuilds the rotation in the
    /// same axis order. The XYZ form needs x and z ranges spanning ±π/2 and a y range within ±π/2,
    /// because y is the asin middle angle. The two special cases cannot both hold, since twist-only
    /// needs z limits of 0.
    /// </summary>
    public static void Clamp(ref Quaternion q,
    ref Vector3 minimumAngle, ref Vector3 maximumAngle, out Quaternion result)
    {
      var xyzOrder = false;
      if(minimumAngle.x <= -Helper.PiOver2 && maximumAngle.x >= Helper.PiOver2 &&
         minimumAngle.y >= -Helper.PiOver2 && maximumAngle.y <= Helper.PiOver2 &&
         minimumAngle.z <= -Helper.PiOver2 && maximumAngle.z >= Helper.PiOver2)
        xyzOrder = true;
      var onlyTwist = false;
      if(minimumAngle.y == 0 && minimumAngle.z == 0 &&
         maximumAngle.y == 0 && maximumAngle.z == 0)
        onlyTwist = true;
      if(xyzOrder)
      {
        Matrix4x4 m;
        MatrixHelper.CreateFromQuaternion(ref q, out m);
        Vector3 eulerAngles;
        CreateEulerAngleXYZ(ref m, out eulerAngles);
        Clamp(ref eulerAngles, ref minimumAngle, ref maximumAngle, out eulerAngles);
        result =
          QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitZ, eulerAngles.z) *
          QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitY, eulerAngles.y) *
          QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitX, eulerAngles.x);
      }
      else if(onlyTwist)
      {
        // Twist-only: the angle 2·acos(w) gets the sign of q.x, and the y and z parts are
        // discarded. Example: (0.5,0,0,0.866) gives π/3; limits [−π/4, π/4] rebuild a 45° X
        // rotation. Math.Sign(0) is 0, so q.x = 0 gives angle 0.
        var angle = Math.Sign(q.x) * (float)Math.Acos(Clamp(q.w, -1f, 1f)) * 2;
        angle = Clamp(angle, minimumAngle.x, maximumAngle.x);
        result = QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitX, angle);
      }
      else
      {
        // Fallback: XZY extraction, rebuilt as Y·Z·X so that X acts first, then Z, then Y.
        Matrix4x4 m;
        MatrixHelper.CreateFromQuaternion(ref q, out m);
        Vector3 eulerAngles;
        CreateEulerAngleXZY(ref m, out eulerAngles);
        Clamp(ref eulerAngles, ref minimumAngle, ref maximumAngle, out eulerAngles);
        result =
          QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitY, eulerAngles.y) *
          QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitZ, eulerAngles.z) *
          QuaternionHelper.CreateFromAxisAngle(Vector3Helper.UnitX, eulerAngles.x);
      }
    }

    public static void Swap<T>(ref T a, ref T b)
    {
      var t = a;
      a = b;
      b = t;
    }

    /// <summary>
    /// Flips both halves when Real.w &lt; 0, so w ends up ≥ 0. Every matrix term in
    /// CreateMatrixFromDualQuaternion is a product of two components, so the flip leaves that
    /// matrix unchanged. w = 0 is left as is.
    /// </summary>
    public static void Regularize(ref DualQuaternion value)
    {
      if (value.Real.w < 0f)
      {
        Negate(ref value.Real, out value.Real);
        Negate(ref value.Dual, out value.Dual);
      }
    }

    /// <summary>
    /// Writes r, g, b, a into bytes i..i+3; the caller must leave four bytes free at i.
    /// </summary>
    public static void Set(Color32 value, byte[] destination, int i)
    {
      destination[i] = value.r;
      destination[i+1] = value.g;
      destination[i+2] = value.b;
      destination[i+3] = value.a;
    }
  }
}
