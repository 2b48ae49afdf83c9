using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SelmeTix
{
    /// <summary>
    /// <para>Represents Quaternions in XYZW floating point format. (64-bit)</para>
    /// <para>标识四元数在XYZW浮点格式。（64位）</para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// When a Quaternion is normalized, X,Y,Z can be thought of as measuring the vector along which an object should be rotated around to yield the desired
    /// value of the rotation. The value W measures the amount of rotation to be applied.
    /// </para>
    /// <para>
    /// Quaternions specifying the same orientation can have different values; for any nonzero value of k, the quaternions X,Y,Z,W and kX,kY,kZ,kW represent the same orientation.
    /// </para>
    /// <para>
    /// See also GPG4, p216.
    /// </para>
    /// </remarks>
    [DebuggerDisplay("{ToString(),nq}")]
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct QuaternionD
    {
        /// <summary>
        /// <para>The coordinates of this quaternion.</para>
        /// <para>这个四元数的坐标。</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// The first three fields are vector parts; the W component is the scalar.
        /// </para>
        /// <para>
        /// Quaternions are guaranteed to be layed out W last to allow some efficiency when interpreting it as a Vector4.
        /// </para>
        /// <para>
        /// 第一个3领域是矢量部分;(四元素)W组件是标量。
        /// </para>
        /// <para>
        /// 四元数保证布局w最后一次，使一些效率解释它为Vector4。
        /// </para>
        /// </remarks>
        [MarshalAs(UnmanagedType.R8)]
        public double x, y, z, w;


        #region Public readonly Properties
        /// <summary>
        /// <para>Gets the length of this quaternion.</para>
        /// <para>获取这个四元数的长度。</para>
        /// </summary>
        /// <value>
        /// <para>square root of LengthSquared, or, equivalently, the norm of this quaternion.</para>
        /// <para>LengthSquared平方根，或者，相当于，这个四元数的规范的。</para>
        /// </value>
        public double Length
        {
            get
            {
                // This is 1 for any rotation quaternion, and the vector transforms rely on that
                // value.
                return Math.Sqrt(x * x + y * y + z * z + w * w);
            }
        }//Length


        /// <summary>
        /// <para>Gets the squared length of this quaternion.</para>
        /// <para>获取这个四元数的平方长度。</para>
        /// </summary>
        /// <value>
        /// <para> X*X + Y*Y + Z*Z + W*W</para>
        /// <para>X*X + Y*Y + Z*Z + W*W</para>
        /// </value>
        public double LengthSquared
        {
            get
            {
                // The square root is skipped so magnitudes can be compared and unit length tested
                // cheaply. Example: (1, 2, 2, 0) gives 9, so Length is 3.
                return x * x + y * y + z * z + w * w;
            }
        }//LengthSquared
        /// <summary>
        /// <para>Returns the identity quaternion.</para>
        /// <para>返回单位四元数。</para>
        /// </summary>
        public static readonly QuaternionD Identity = new QuaternionD(0, 0, 0, 1);
        #endregion


        #region Constructors
        /// <summary>
        /// <para>Construct a quaternion.</para>
        /// <para>构造一个四元数。</para>
        /// </summary>
        /// <param name="x">
        /// <para>The X component of the quaternion.</para>
        /// <para>这四元组的X分量。</para>
        /// </param>
        /// <param name="y">
        /// <para>The Y component of the quaternion</para>
        /// <para>这四元数的Y成分</para>
        /// </param>
        /// <param name="z">
        /// <para> The Z component of the quaternion.</para>
        /// <para>四元数的Z分量。</para>
        /// </param>
        /// <param name="w">
        /// <para>The W component of the quaternion.</para>
        /// <para>作为这四元数的分量。</para>
        /// </param>
        public QuaternionD(double x, double y, double z, double w)
        {
            // The values are stored as given, with no normalization. They act as a rotation in the
            // vector transforms only if x*x + y*y + z*z + w*w is 1.
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// <para>Construct a quaternion.</para>
        /// <para>构造一个四元数。</para>
        /// </summary>
        /// <param name="vectorPart">
        /// <para>Any other vector that should form the X,Y, and Z fields of this quaternion.</para>
        /// <para>其他任何向量，形成这个四元数的X，Y和Z字段。</para>
        /// </param>
        /// <param name="scalarPart">
        /// <para>The W component of the quaternion.</para>
        /// <para>作为这四元数的分量。</para>
        /// </param>
        public QuaternionD(ref Vec3DF vectorPart, double scalarPart)
        {
            // The vector part fills x, y and z and the scalar fills w, with no normalization. So
            // (axis * sin(a/2), cos(a/2)) builds a rotation by a.
            x = vectorPart.x;
            y = vectorPart.y;
            z = vectorPart.z;
            w = scalarPart;
        }
        /// <summary>
        /// <para>Construct a new quaternion from a rotation Matrix.</para>
        /// <para>构造一个新的四元数从一个旋转矩阵。</para>
        /// </summary>
        /// <param name="mat">
        /// <para>The mat.</para>
        /// </param>
        public QuaternionD(ref Matrix44F mat)
        {
            // Passing this as the out argument assigns all four fields, which a struct constructor
            // must do before it returns.
            CreateFromRotationMatrix(ref mat, out this);
        }
        #endregion

        #region createfromrotationmatrix

        /// <summary>
        /// <para>Calculates a Quaternion from a rotation Matrix44F.</para>
        /// <para>计算一个从旋转矩阵44的四元数。</para>
        /// </summary>
        /// <param name="matrix">
        /// <para>The Matrix44F that holding the rotation.</para>
        /// <para>这Matrix44F举办的轮换。</para>
        /// </param>
        /// <param name="result">
        /// <para>The result.</para>
        /// </param>
        public static void CreateFromRotationMatrix(ref Matrix44F matrix, out QuaternionD result)
        {
            // The upper 3x3 must be a pure rotation; scale or shear gives a quaternion that is not
            // unit length. The branch picks the largest of the trace and the three diagonal
            // entries. In every branch this keeps the square root argument at least 1, so the 0.5
            // / invSum divisor never nears zero. Only the trace branch makes w positive. The other
            // branches can yield a negative w, which is the same rotation as its negation.
            double sum = matrix.m11 + matrix.m22 + matrix.m33;
            double invSum;

            // In the trace branch, w = sqrt(trace + 1) / 2 and the off-diagonal differences give
            // x, y and z. Example: the identity matrix gives sum 3, invSum 2, w 1 and x = y = z =
            // 0.
            if (sum > 0)
            {
                invSum = Math.Sqrt(sum + 1);
                result.w = invSum * 0.5;
                invSum = 0.5 / invSum;
                // The index order m23 - m32 fixes the direction of rotation. Swapping the indices
                // negates the vector part, which yields the inverse rotation.
                result.x = (matrix.m23 - matrix.m32) * invSum;
                result.y = (matrix.m31 - matrix.m13) * invSum;
                result.z = (matrix.m12 - matrix.m21) * invSum;
            }
            else if ((matrix.m11 >= matrix.m22) && (matrix.m11 >= matrix.m33))
            {
                invSum = Math.Sqrt(1 + matrix.m11 - matrix.m22 - matrix.m33);
                double inv2 = 0.5 / invSum;
                result.x = 0.5 * invSum;
                result.y = (matrix.m12 + matrix.m21) * inv2;
                result.z = (matrix.m13 + matrix.m31) * inv2;
                result.w = (matrix.m23 - matrix.m32) * inv2;
            }
            else if (matrix.m22 > matrix.m33)
            {
                invSum = Math.Sqrt(1 + matrix.m22 - matrix.m11 - matrix.m33);
                double inv2 = 0.5 / invSum;
                result.x = (matrix.m21 + matrix.m12) * inv2;
                result.y = 0.5 * invSum;
                result.z = (matrix.m32 + matrix.m23) * inv2;
                result.w = (matrix.m31 - matrix.m13) * inv2;
            }
            else
            {
                invSum = (Math.Sqrt(1 + matrix.m33 - matrix.m11 - matrix.m22));
                double inv2 = 0.5 / invSum;
                result.x = (matrix.m31 + matrix.m13) * inv2;
                result.y = (matrix.m32 + matrix.m23) * inv2;
                result.z = 0.5 * invSum;
                result.w = (matrix.m12 - matrix.m21) * inv2;
            }
        }//CreateFromRotationMatrix(Matrix)

        /// <summary>
        /// <para>Calculates a quaternion from a rotation Matrix44F.</para>
        /// <para>计算四元数从一个旋转矩阵M44F。</para>
        /// </summary>
        /// <param name="matrix">
        /// <para>The Matrix44F that holding the rotation.</para>
        /// <para>这Matrix44F举办的轮换。</para>
        /// </param>
        /// <returns>
        /// <para>The result quaternion.</para>
        /// <para>结果的四元数。</para>
        /// </returns>
        public static QuaternionD CreateFromRotationMatrix(Matrix44F matrix)
        {
            QuaternionD result;
            // This is the same algorithm as the ref overload above; a change to one must go into
            // both.
            double sum = matrix.m11 + matrix.m22 + matrix.m33;

            if (sum > 0)
            {
                double invSum = Math.Sqrt(sum + 1);
                result.w = invSum * 0.5;
                invSum = 0.5 / invSum;
                result.x = (matrix.m23 - matrix.m32) * invSum;
                result.y = (matrix.m31 - matrix.m13) * invSum;
                result.z = (matrix.m12 - matrix.m21) * invSum;
            }
            else if ((matrix.m11 >= matrix.m22) && (matrix.m11 >= matrix.m33))
            {
                double invSum = Math.Sqrt(1 + matrix.m11 - matrix.m22 - matrix.m33);
                double inv2 = 0.5 / invSum;
                result.x = 0.5 * invSum;
                result.y = (matrix.m12 + matrix.m21) * inv2;
                result.z = (matrix.m13 + matrix.m31) * inv2;
                result.w = (matrix.m23 - matrix.m32) * inv2;
            }
            else if (matrix.m22 > matrix.m33)
            {
                double invSum = Math.Sqrt(1 + matrix.m22 - matrix.m11 - matrix.m33);
                double inv2 = 0.5 / invSum;
                result.x = (matrix.m21 + matrix.m12) * inv2;
                result.y = 0.5 * invSum;
                result.z = (matrix.m32 + matrix.m23) * inv2;
                result.w = (matrix.m31 - matrix.m13) * inv2;
            }
            else
            {
                double invSum = Math.Sqrt(1 + matrix.m33 - matrix.m11 - matrix.m22);
                double inv2 = 0.5 / invSum;
                result.x = (matrix.m31 + matrix.m13) * inv2;
                result.y = (matrix.m32 + matrix.m23) * inv2;
                result.z = 0.5 * invSum;
                result.w = (matrix.m12 - matrix.m21) * inv2;
            }

            return result;
        }//CreateFromRotationMatrix(Matrix44F matrix)

        #endregion

        #region CreateFromYawPitchRoll
        /// <summary>
        /// <para>Creates a new Quaternion from the given yaw, pitch, and roll.</para>
        /// <para>创建一个新的四元数的偏航，俯仰角，滚转角给出了。</para>
        /// </summary>
        /// <param name="yaw">
        /// <para>The yaw angle, in radians, around the Y axis.</para>
        /// <para>偏角，以弧度为单位，在Y轴附近的。</para>
        /// </param>
        /// <param name="pitch">
        /// <para>The pitch  angle, in radians, around the X axis.</para>
        /// <para>俯仰角  角度，在弧度，在X轴附近。</para>
        /// </param>
        /// <param name="roll">
        /// <para>The roll angle, in radians, around the Z axis.</para>
        /// <para>在横摇角，以弧度为单位，在Z轴前后一定范围内。</para>
        /// </param>
        /// <param name="result">
        /// <para>When the method completes,contains the created Quaternion.</para>
        /// <para>当方法完成，包含创建的四元数。</para>
        /// </param>
        public static void CreateFromYawPitchRoll(double yaw, double pitch, double roll, out QuaternionD result)
        {
            // The angles are halved because a quaternion holds the sine and cosine of half its
            // rotation. Example: yaw = pi with pitch = roll = 0 gives sinYaw 1 and cosYaw 0, so
            // the result is (0, 1, 0, 0), a half turn about Y.
            double halfRoll = roll * 0.5;
            double sinRoll = Math.Sin(halfRoll);
            double cosRoll = Math.Cos(halfRoll);
            double halfPitch = pitch * 0.5;
            double sinPitch = Math.Sin(halfPitch);
            double cosPitch = Math.Cos(halfPitch);
            double halfYaw = yaw * 0.5;
            double sinYaw = Math.Sin(halfYaw);
            double cosYaw = Math.Cos(halfYaw);
            // These four lines expand the Hamilton product qYaw * qPitch * qRoll of the three
            // single-axis quaternions. Under Concatenate's order that means roll is applied first,
            // then pitch, then yaw. The signs encode that order, so they must change together.
            result.x = (cosYaw * sinPitch * cosRoll) + (sinYaw * cosPitch * sinRoll);
            result.y = (sinYaw * cosPitch * cosRoll) - (cosYaw * sinPitch * sinRoll);
            result.z = (cosYaw * cosPitch * sinRoll) - (sinYaw * sinPitch * cosRoll);
            result.w = (cosYaw * cosPitch * cosRoll) + (sinYaw * sinPitch * sinRoll);
        }//CreateFromYawPitchRoll

        /// <summary>
        /// <para>Creates a new Quaternion from the given yaw, pitch, and roll.</para>
        /// <para>创建一个新的四元数的偏航，俯仰角，滚转角给出了。</para>
        /// </summary>
        /// <param name="yaw">
        /// <para>The yaw angle, in radians, around the Y axis.</para>
        /// <para>偏角，以弧度为单位，在Y轴附近的。</para>
        /// </param>
        /// <param name="pitch">
        /// <para>The pitch  angle, in radians, around the X axis.</para>
        /// <para>俯仰角  角度，在弧度，在X轴附近。</para>
        /// </param>
        /// <param name="roll">
        /// <para>The roll angle, in radians, around the Z axis.</para>
        /// <para>在横摇角，以弧度为单位，在Z轴前后一定范围内。</para>
        /// </param>
        /// <returns>
        /// <para>When the method completes,contains the created Quaternion.</para>
        /// <para>当方法完成，包含创建的四元数。</para>
        /// </returns>
        public static QuaternionD CreateFromYawPitchRoll(double yaw, double pitch, double roll)
        {
            // This is the same formula as the out overload above; a change to one must go into
            // both.
            double halfRoll = roll * 0.5;
            double sinRoll = Math.Sin(halfRoll);
            double cosRoll = Math.Cos(halfRoll);
            double halfPitch = pitch * 0.5;
            double sinPitch = Math.Sin(halfPitch);
            double cosPitch = Math.Cos(halfPitch);
            double halfYaw = yaw * 0.5;
            double sinYaw = Math.Sin(halfYaw);
            double cosYaw = Math.Cos(halfYaw);
            QuaternionD result;
            result.x = (cosYaw * sinPitch * cosRoll) + (sinYaw * cosPitch * sinRoll);
            result.y = (sinYaw * cosPitch * cosRoll) - (cosYaw * sinPitch * sinRoll);
            result.z = (cosYaw * cosPitch * sinRoll) - (sinYaw * sinPitch * cosRoll);
            result.w = (cosYaw * cosPitch * cosRoll) + (sinYaw * sinPitch * sinRoll);
            return result;
        }//CreateFromYawPitchRoll
        #endregion

        #region +
        /// <summary>
        /// <para>Adds two quaternions.</para>
        /// <para>添加两四元数。</para>
        /// </summary>
        /// <param name="quaternion1">
        /// <para>The first quaternion to add.</para>
        /// <para>第一四元数相加。</para>
        /// </param>
        /// <param name="quaternion2">
        /// <para>The second quaternion to add.</para>
        /// <para>第二四元数相加。</para>
        /// </param>
        /// <param name="result">
        /// <para>When the method completes, the sum of the two quaternions.</para>
        /// <para>当方法完成，这两方的四元数之和。</para>
        /// </param>
        public static void Add(ref QuaternionD quaternion1, ref QuaternionD quaternion2, out QuaternionD result)
        {
            // This is a component-wise sum; the result is generally not unit length and is not a
            // combined rotation. Concatenate or Multiply combine rotations.
            result.x = quaternion1.x + quaternion2.x;
            result.y = quaternion1.y + quaternion2.y;
            result.z = quaternion1.z + quaternion2.z;
            result.w = quaternion1.w + quaternion2.w;
        }

        /// <summary>
        /// <para>Adds two quaternions.</para>
        /// <para>添加两四元数。</para>
        /// </summary>
        /// <param name="quaternion1">
        /// <para>The first quaternion to add.</para>
        /// <para>第一四元数相加。</para>
        /// </param>
        /// <param name="quaternion2">
        /// <para> The second quaternion to add.</para>
        /// <para>第二四元数相加。</para>
        /// </param>
        /// <returns>
        /// <para>The sum of the two quaternions.</para>
        /// <para>两四元数的和。</para>
        /// </returns>
        public static QuaternionD Add(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            QuaternionD result;
            result.x = quaternion1.x + quaternion2.x;
            result.y = quaternion1.y + quaternion2.y;
            result.z = quaternion1.z + quaternion2.z;
            result.w = quaternion1.w + quaternion2.w;

            return result;
        }
        /// <summary>
        /// <para>Adds two quaternions.</para>
        /// <para>添加两四元数。</para>
        /// </summary>
        /// <param name="quaternion1">
        /// <para>The first quaternion to add.</para>
        /// <para>第一四元数相加。</para>
        /// </param>
        /// <param name="quaternion2">
        /// <para> The second quaternion to add.</para>
        /// <para>第二四元数相加。</para>
        /// </param>
        /// <returns>
        /// <para>The sum of the two quaternions.</para>
        /// <para>两四元数的和。</para>
        /// </returns>
        public static QuaternionD operator +(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            QuaternionD result;
            result.x = quaternion1.x + quaternion2.x;
            result.y = quaternion1.y + quaternion2.y;
            result.z = quaternion1.z + quaternion2.z;
            result.w = quaternion1.w + quaternion2.w;
            return result;
        }
        #endregion

        #region transform
        /// <summary>
        /// <para>Quaternions can be used to rotate vectors.</para>
        /// <para>四元数可以用来旋转向量。</para>
        /// </summary>
        /// <param name="quaternion">
        /// <para>The quaternion.</para>
        /// </param>
        /// <param name="v">
        /// <para>Vector being transformed.</para>
        /// <para>矢量被转换。</para>
        /// </param>
        /// <returns>
        /// <para>Transformed vector.</para>
        /// <para>转换后的矢量。</para>
        /// </returns>
        public static Vec3DD operator *(QuaternionD quaternion, Vec3DD v)
        {
            // The formula is v' = v + 2w(u x v) + 2 u x (u x v), where u is the vector part. It
            // matches a rotation only for a unit quaternion; any other length gives a result that
            // is not a pure rotation. Example: for 90 degrees about Z, q = (0, 0, 0.7071, 0.7071)
            // and v = (1, 0, 0). Then uv times 2w is (0, 1, 0), uuv times 2 is (-1, 0, 0), and the
            // result is (0, 1, 0).
            Vec3DD quatVec = new Vec3DD(quaternion.x,quaternion.y,quaternion.z);
            Vec3DD uv,uuv;
            Vec3DD.Cross(ref quatVec, ref v, out uv);
            Vec3DD.Cross(ref quatVec, ref uv, out uuv);
            uv *= (2.0 * quaternion.w);
            uuv *= 2.0;
            return v + uv + uuv;
        }//multiply Quaternion*Vec3DD
        /// <param name="v">
        /// <para>The const running-time value that you would want to convert to the representation of this coordinate system,like from right-handed to left-handed system.</para>
        /// </param>
        /// <returns>
        /// <para>When using along the coordinate system where this quaternion is constructed,you will get the same value in that coordinate system.</para>
        /// </returns>
        public Vec3DD TransformVector(Vec3DD v)
        {
            Vec3DD result;
            TransformVector(ref v, out result);
            return result;
        }
        /// <param name="v">
        /// <para>The const running-time value that you would want to convert to the representation of this coordinate system,like from right-handed to left-handed system.</para>
        /// </param>
        /// <param name="outVec">
        /// <para>When using along the coordinate system where this quaternion is constructed,this will be the same value in that coordinate system.</para>
        /// </param>
        public void TransformVector(ref Vec3DD v, out Vec3DD outVec)
        {
            // This uses the same formula as operator *(QuaternionD, Vec3DD), applied to this
            // instance's fields; the two must change together.
            Vec3DD quatVec = new Vec3DD(x, y, z);
            Vec3DD uv, uuv;
            Vec3DD.Cross(ref quatVec, ref v, out uv);
            Vec3DD.Cross(ref quatVec, ref uv, out uuv);
            uv *= (2.0 * w);
            uuv *= 2.0;
            outVec = v + uv + uuv;
        }//TransformVector(in,out)
        #endregion

        #region *(Concatenate)
        /// <summary>
        /// <para>Concatenates two quaternions; the result represents the value1 rotation followed by the value2 rotation.</para>
        /// <para>连接两四元数;结果代表value1旋转后value2旋转。</para>
        /// </summary>
        /// <param name="value1">
        /// <para>The first quaternion rotation in the series.</para>
        /// <para>第一四元数旋转的系列。</para>
        /// </param>
        /// <param name="value2">
        /// <para>The second quaternion rotation in the series.</para>
        /// <para>第二四元数旋转在系列中。</para>
        /// </param>
        /// <param name="result">
        /// <para>When the method completes, contains a new quaternion representing the (value1 then value2) rotation.</para>
        /// <para>当方法完成，包含一个新的四元数表示的（value1然后value2）旋转。</para>
        /// </param>
        public static void Concatenate(ref QuaternionD value1, ref QuaternionD value2, out QuaternionD result)
        {
            // This computes the Hamilton product value2 * value1, because the cross term is value2
            // x value1. Rotating a vector by the result therefore applies value1 first and value2
            // second. It is the reverse of Multiply, which gives quaternion1 * quaternion2.
            double ax = value2.y * value1.z - value2.z * value1.y;
            double ay = value2.z * value1.x - value2.x * value1.z;
            double az = value2.x * value1.y - value2.y * value1.x;
            double dot = value2.x * value1.x + value2.y * value1.y + value2.z * value1.z;
            result.x = value2.x * value1.w + value1.x * value2.w + ax;
            result.y = value2.y * value1.w + value1.y * value2.w + ay;
            result.z = value2.z * value1.w + value1.z * value2.w + az;
            result.w = value2.w * value1.w - dot;
        }//Concatenate(value1 then value2) 

        /// <summary>
        /// <para>Concatenates two quaternions; the result represents the value1 rotation followed by the value2 rotation.</para>
        /// <para>连接两四元数;结果代表value1旋转后value2旋转。</para>
        /// </summary>
        /// <param name="value1">
        /// <para>The first quaternion rotation in the series.</para>
        /// <para>第一四元数旋转的系列。</para>
        /// </param>
        /// <param name="value2">
        /// <para>The second quaternion rotation in the series.</para>
        /// <para>第二四元数旋转在系列中。</para>
        /// </param>
        /// <returns>
        /// <para>A new quaternion representing the (value1 then value2) rotation.</para>
        /// <para>一个新的四元数表示的（value1然后value2）旋转。</para>
        /// </returns>
        public static QuaternionD Concatenate(QuaternionD value1, QuaternionD value2)
        {
            QuaternionD result;
            double ax = value2.y * value1.z - value2.z * value1.y;
            double ay = value2.z * value1.x - value2.x * value1.z;
            double az = value2.x * value1.y - value2.y * value1.x;
            double dot = value2.x * value1.x + value2.y * value1.y + value2.z * value1.z;
            result.x = value2.x * value1.w + value1.x * value2.w + ax;
            result.y = value2.y * value1.w + value1.y * value2.w + ay;
            result.z = value2.z * value1.w + value1.z * value2.w + az;
            result.w = value2.w * value1.w - dot;
            return result;
        }//Concatenate(value1 then value2)

        /// <summary>
        /// <para>Concatenates two quaternions; the result represents the value1 rotation followed by the value2 rotation.</para>
        /// <para>连接两四元数;结果代表value1旋转后value2旋转。</para>
        /// </summary>
        /// <param name="value1">
        /// <para>The first quaternion rotation in the series.</para>
        /// <para>第一四元数旋转的系列。</para>
        /// </param>
        /// <param name="value2">
        /// <para>The second quaternion rotation in the series.</para>
        /// <para>第二四元数旋转在系列中。</para>
        /// </param>
        /// <returns>
        /// <para>A new quaternion representing the (value1 then  value2) rotation.</para>
        /// <para>一个新的四元数表示的（value1然后 value2）旋转。</para>
        /// </returns>
        public static QuaternionD operator *(QuaternionD value1, QuaternionD value2)
        {
            QuaternionD result;
            double ax = value2.y * value1.z - value2.z * value1.y;
            double ay = value2.z * value1.x - value2.x * value1.z;
            double az = value2.x * value1.y - value2.y * value1.x;
            double dot = value2.x * value1.x + value2.y * value1.y + value2.z * value1.z;
            result.x = value2.x * value1.w + value1.x * value2.w + ax;
            result.y = value2.y * value1.w + value1.y * value2.w + ay;
            result.z = value2.z * value1.w + value1.z * value2.w + az;
            result.w = value2.w * value1.w - dot;
            return result;
        }//operation multiply Concatenate
        #endregion

        #region Conjugate
        /// <summary>
        /// <para>Conjugates this quaternion.</para>
        /// <para>这四元数的共轭。</para>
        /// </summary>
        public void SelfConjugate()
        {
            // Only the vector part is negated. For a unit quaternion this gives the inverse
            // rotation without a division.
            x = -x;
            y = -y;
            z = -z;
        }//Conjugate

        /// <summary>
        /// <para>Conjugates a quaternion.</para>
        /// <para>共轭的四元数。</para>
        /// </summary>
        /// <param name="value">
        /// <para>The quaternion to conjugate.</para>
        /// <para>共轭的四元数。</para>
        /// </param>
        /// <param name="result">
        /// <para>When the method completes, contains the conjugated quaternion.</para>
        /// <para>当方法完成，共轭的四元数包含。</para>
        /// </param>
        /// <remarks>
        /// See also "http://mathworld.wolfram.com/QuaternionConjugate.html" or search for "Quaternion conjugate".
        /// </remarks>
        public static void Conjugate(ref QuaternionD value, out QuaternionD result)
        {
            // w keeps its sign; only x, y and z are negated.
            result.x = -value.x;
            result.y = -value.y;
            result.z = -value.z;
            result.w = value.w;
        }//Conjugate

        /// <summary>
        /// <para>Conjugates a quaternion.</para>
        /// <para>共轭的四元数。</para>
        /// </summary>
        /// <param name="value">
        /// <para>The quaternion to conjugate.</para>
        /// <para>共轭的四元数。</para>
        /// </param>
        /// <returns>
        /// <para>The conjugated quaternion.</para>
        /// <para>共轭的四元数。</para>
        /// </returns>
        /// <remarks>
        /// See also "http://mathworld.wolfram.com/QuaternionConjugate.html" or search for "Quaternion conjugate".
        /// </remarks>
        public static QuaternionD Conjugate(QuaternionD value)
        {
            QuaternionD result;
            // This is the same as the ref overload above.
            result.x = -value.x;
            result.y = -value.y;
            result.z = -value.z;
            result.w = value.w;

            return result;
        }//Conjugate

        #endregion

        #region CreateFromAxisAngle

        /// <summary>
        /// Creates a quaternion given a rotation axis and an angle.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="result">When the method completes, contains the newly created quaternion.</param>
        public static void CreateFromAxisAngle(ref Vec3DF axis, double angle, out QuaternionD result)
        {
            // The axis is not normalized here, so the result is unit length only if the axis is.
            // Example: axis (0, 0, 1) with angle pi/2 gives (0, 0, 0.7071, 0.7071). An angle of 2
            // pi gives w = -1, which is the same rotation as the identity.
            double halfAngle = angle * 0.5;
            double s = System.Math.Sin(halfAngle);
            double c = System.Math.Cos(halfAngle);

            result.x = axis.x * s;
            result.y = axis.y * s;
            result.z = axis.z * s;
            result.w = c;
        }//CreateFromAxisAngle

        /// <summary>
        /// Creates a quaternion given a rotation axis and an angle.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="angle">The angle.</param>
        /// <returns>The newly created quaternion.</returns>
        public static QuaternionD CreateFromAxisAngle(Vec3DF axis, double angle)
        {
            // This is the same as the ref overload above; a change to one must go into both.
            double halfAngle = angle * 0.5;
            double s = System.Math.Sin(halfAngle);
            double c = System.Math.Cos(halfAngle);

            QuaternionD result;
            result.x = axis.x * s;
            result.y = axis.y * s;
            result.z = axis.z * s;
            result.w = c;

            return result;
        }//CreateFromAxisAngle

        #endregion

        #region /
        /// <summary>
        /// Divides a quaternion by another.
        /// </summary>
        /// <param name="quaternion1">The dividend.</param>
        /// <param name="quaternion2">The divisor.</param>
        /// <param name="result">When the method completes, contains the result of the calculation.</param>
        public static void Divide(ref QuaternionD quaternion1, ref QuaternionD quaternion2, out QuaternionD result)
        {
            // The result is quaternion1 * inverse(quaternion2) in Hamilton order. The inverse is
            // the conjugate divided by the squared length, so the divisor need not be unit. A zero
            // divisor makes invLengthSquared infinite and the result NaN.
            double x = quaternion2.x;
            double y = quaternion2.y;
            double z = quaternion2.z;
            double w = quaternion2.w;
            double lengthSquared = (((x * x) + (y * y)) + (z * z)) + (w * w);
            double invLengthSquared = 1 / lengthSquared;
            double invX = -x * invLengthSquared;
            double invY = -y * invLengthSquared;
            double invZ = -z * invLengthSquared;
            double invW = w * invLengthSquared;
            // This is the cross product of quaternion1 with the inverse, laid out the same way as
            // in Multiply.
            double crossX = (quaternion1.y * invZ) - (quaternion1.z * invY);
            double crossY = (quaternion1.z * invX) - (quaternion1.x * invZ);
            double crossZ = (quaternion1.x * invY) - (quaternion1.y * invX);
            double dot = ((quaternion1.x * invX) + (quaternion1.y * invY)) + (quaternion1.z * invZ);
            result.x = ((quaternion1.x * invW) + (invX * quaternion1.w)) + crossX;
            result.y = ((quaternion1.y * invW) + (invY * quaternion1.w)) + crossY;
            result.z = ((quaternion1.z * invW) + (invZ * quaternion1.w)) + crossZ;
            result.w = (quaternion1.w * invW) - dot;
        }//Divide


        /// <summary>
        /// Divides a quaternion by another.
        /// </summary>
        /// <param name="quaternion1">The dividend.</param>
        /// <param name="quaternion2">The divisor.</param>
        /// <returns>The result of the division.</returns>
        public static QuaternionD operator /(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            // This is the same as Divide; all three division overloads must change together.
            QuaternionD result;
            double x = quaternion2.x;
            double y = quaternion2.y;
            double z = quaternion2.z;
            double w = quaternion2.w;
            double lengthSquared = (((x * x) + (y * y)) + (z * z)) + (w * w);
            double invLengthSquared = 1 / lengthSquared;
            double invX = -x * invLengthSquared;
            double invY = -y * invLengthSquared;
            double invZ = -z * invLengthSquared;
            double invW = w * invLengthSquared;
            double crossX = (quaternion1.y * invZ) - (quaternion1.z * invY);
            double crossY = (quaternion1.z * invX) - (quaternion1.x * invZ);
            double crossZ = (quaternion1.x * invY) - (quaternion1.y * invX);
            double dot = ((quaternion1.x * invX) + (quaternion1.y * invY)) + (quaternion1.z * invZ);
            result.x = ((quaternion1.x * invW) + (invX * quaternion1.w)) + crossX;
            result.y = ((quaternion1.y * invW) + (invY * quaternion1.w)) + crossY;
            result.z = ((quaternion1.z * invW) + (invZ * quaternion1.w)) + crossZ;
            result.w = (quaternion1.w * invW) - dot;
            return result;
        }//Divide

        /// <summary>
        /// Divides a quaternion by another.
        /// </summary>
        /// <param name="quaternion1">The dividend.</param>
        /// <param name="quaternion2">The divisor.</param>
        /// <returns>The result of the division.</returns>
        public static QuaternionD Divide(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            // This is the same as the ref overload and the / operator; change all three together.
            QuaternionD result;
            double x = quaternion2.x;
            double y = quaternion2.y;
            double z = quaternion2.z;
            double w = quaternion2.w;
            double lengthSquared = (((x * x) + (y * y)) + (z * z)) + (w * w);
            double invLengthSquared = 1 / lengthSquared;
            double invX = -x * invLengthSquared;
            double invY = -y * invLengthSquared;
            double invZ = -z * invLengthSquared;
            double invW = w * invLengthSquared;
            double crossX = (quaternion1.y * invZ) - (quaternion1.z * invY);
            double crossY = (quaternion1.z * invX) - (quaternion1.x * invZ);
            double crossZ = (quaternion1.x * invY) - (quaternion1.y * invX);
            double dot = ((quaternion1.x * invX) + (quaternion1.y * invY)) + (quaternion1.z * invZ);
            result.x = ((quaternion1.x * invW) + (invX * quaternion1.w)) + crossX;
            result.y = ((quaternion1.y * invW) + (invY * quaternion1.w)) + crossY;
            result.z = ((quaternion1.z * invW) + (invZ * quaternion1.w)) + crossZ;
            result.w = (quaternion1.w * invW) - dot;
            return result;
        }//Divide

        #endregion


        #region ^(Dot)
        /// <summary>
        /// <para>Returns the dot product of two quaternions.</para>
        /// <para>返回两四元数的点积。</para>
        /// </summary>
        /// <param name="quaternion1">The first quaternion.</param>
        /// <param name="quaternion2">The second quaternion.</param>
        /// <returns>The dot product.</returns>
        public static double Dot(ref QuaternionD quaternion1, ref QuaternionD quaternion2)
        {
            double result;
            // For unit quaternions this is the cosine of half the angle between the two rotations.
            // A negative value means the two lie in opposite hemispheres, and q and -q are the
            // same rotation.
            result = (((quaternion1.x * quaternion2.x) + (quaternion1.y * quaternion2.y)) + (quaternion1.z * quaternion2.z)) + (quaternion1.w * quaternion2.w);

            return result;
        }

        /// <summary>
        /// <para>Returns the dot product of two quaternions.</para>
        /// <para>返回两四元数的点积。</para>
        /// </summary>
        /// <param name="quaternion1">The first quaternion.</param>
        /// <param name="quaternion2">The second quaternion.</param>
        /// <returns>The dot product.</returns>
        public static double Dot(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            double result;
            result = (((quaternion1.x * quaternion2.x) + (quaternion1.y * quaternion2.y)) + (quaternion1.z * quaternion2.z)) + (quaternion1.w * quaternion2.w);

            return result;
        }

        /// <summary>
        /// <para>Returns the dot product of two quaternions.</para>
        /// <para>返回两四元数的点积。</para>
        /// </summary>
        /// <param name="quaternion1">The first quaternion.</param>
        /// <param name="quaternion2">The second quaternion.</param>
        /// <returns>The dot product.</returns>
        public static double operator ^(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            // In C# the ^ operator binds more loosely than +, - and ==. So a ^ b == c parses as a
            // ^ (b == c), and the dot product must be parenthesized as (a ^ b) inside larger
            // expressions.
            double result;
            result = (((quaternion1.x * quaternion2.x) + (quaternion1.y * quaternion2.y)) + (quaternion1.z * quaternion2.z)) + (quaternion1.w * quaternion2.w);

            return result;
        }//dot

        #endregion

        #region Inverse

        /// <summary>
        /// Returns the inverse of a quaternion.
        /// </summary>
        /// <param name="quaternion">The source quaternion.</param>
        /// <param name="result">When the method completes, contains the inverted quaternion.</param>
        public static void Inverse(ref QuaternionD quaternion, out QuaternionD result)
        {
            // This is the conjugate divided by the squared length, so quaternion * inverse is the
            // identity for any nonzero input; at unit length it equals Conjugate. Example: (0, 0,
            // 0, 2) gives (0, 0, 0, 0.5). A zero quaternion makes factor infinite and the result
            // NaN.
            double factor = quaternion.x * quaternion.x + quaternion.y * quaternion.y + quaternion.z * quaternion.z + quaternion.w * quaternion.w;

            factor = 1f / factor;

            result.x = -quaternion.x * factor;
            result.y = -quaternion.y * factor;
            result.z = -quaternion.z * factor;
            result.w = quaternion.w * factor;
        }

        /// <summary>
        /// Returns the inverse of a quaternion.
        /// </summary>
        /// <param name="quaternion">The source quaternion.</param>
        /// <returns>The inverted quaternion.</returns>
        public static QuaternionD Inverse(QuaternionD quaternion)
        {
            // This is the same as the ref overload above; a change to one must go into both.
            double factor = quaternion.x * quaternion.x + quaternion.y * quaternion.y + quaternion.z * quaternion.z + quaternion.w * quaternion.w;

            factor = 1f / factor;

            QuaternionD result;
            result.x = -quaternion.x * factor;
            result.y = -quaternion.y * factor;
            result.z = -quaternion.z * factor;
            result.w = quaternion.w * factor;

            return result;
        }//Inverse

        /// <summary>
        /// Conjugates and renormalizes the quaternion.
        /// </summary>
        public void SelfInverse()
        {
            // It divides by the squared length rather than the length, so the result is the true
            // inverse. The result is unit length only when the input was. Example: (0, 0, 0, 2)
            // becomes (0, 0, 0, 0.5).
            double factor = x * x + y * y + z * z + w * w;

            factor = 1f / factor;

            x = -x * factor;
            y = -y * factor;
            z = -z * factor;
            w *= factor;
        }//Inverse

        #endregion

        #region lerp(Linear interpolation)

        /// <summary>
        /// <para>Performs a linear interpolation between two quaternions.</para>
        /// <para>在两四元数之间的线性插值。</para>
        /// </summary>
        /// <param name="quaternion1">The start quaternion to be interpolated.</param>
        /// <param name="quaternion2">The end quaternion to be interpolated.</param>
        /// <param name="amount">The value amount.</param>
        /// <param name="result">When the method completes, contains the linear interpolation of the two quaternions.</param>
        /// <remarks>
        /// <para>
        /// This method performs the linear interpolation based on the following formula.
        /// </para>
        /// <code>start + (end - start) * amount</code>
        /// <para>
        /// This method can be previously checked using the Dot method to determine weither
        /// the amount lies between zero and one;
        /// if not this method will extrapolate the values.
        /// Passing amounts bigger than one and negaive amounts will result
        /// on extrapolation of the quaternion.
        /// </para>
        /// </remarks>
        public static void Lerp(ref QuaternionD quaternion1, ref QuaternionD quaternion2, double amount, out QuaternionD result)
        {
            // Negating quaternion2 when the dot product is negative picks the shorter arc, since q
            // and -q are the same rotation. Without the flip, the blend can swing the long way
            // round.
            double invAmount = 1 - amount;
            double dot = quaternion1.x * quaternion2.x + quaternion1.y * quaternion2.y + quaternion1.z * quaternion2.z + quaternion1.w * quaternion2.w;
            if (dot >= 0)
            {
                result.x = invAmount * quaternion1.x + amount * quaternion2.x;
                result.y = invAmount * quaternion1.y + amount * quaternion2.y;
                result.z = invAmount * quaternion1.z + amount * quaternion2.z;
                result.w = invAmount * quaternion1.w + amount * quaternion2.w;
            }
            else
            {
                result.x = invAmount * quaternion1.x - amount * quaternion2.x;
                result.y = invAmount * quaternion1.y - amount * quaternion2.y;
                result.z = invAmount * quaternion1.z - amount * quaternion2.z;
                result.w = invAmount * quaternion1.w - amount * quaternion2.w;
            }
            // The straight blend falls short of unit length between the ends, so it is
            // renormalized; the result is unit length even when the inputs are not. An amount
            // outside 0..1 extrapolates. Example: identity and (0, 0, 1, 0) at amount 0.5 blend to
            // (0, 0, 0.5, 0.5). That renormalizes to (0, 0, 0.7071, 0.7071), which is 90 degrees
            // about Z.
            dot = result.x * result.x + result.y * result.y + result.z * result.z + result.w * result.w;
            dot = 1 / Math.Sqrt(dot);
            result.x *= dot;
            result.y *= dot;
            result.z *= dot;
            result.w *= dot;
        }//Lerp

        /// <summary>
        /// Performs a linear interpolation between two quaternions.
        /// </summary>
        /// <param name="quaternion1">The start quaternion to be interpolated.</param>
        /// <param name="quaternion2">The end quaternion to be interpolated.</param>
        /// <param name="amount">The value amount.</param>
        /// <returns>The linear interpolation of the two quaternions.</returns>
        /// <remarks>
        /// <para>This method performs the linear interpolation based on the following formula.</para>
        /// <code>start + (end - start) * amount</code>
        /// <para>
        /// This method can be previously checked using the Dot method to determine weither
        /// the amount lies between zero and one;
        /// if not this method will extrapolate the values.
        /// Passing amounts bigger than one and negaive amounts will result
        /// on extrapolation of the quaternion.
        /// </para>
        /// </remarks>
        public static QuaternionD Lerp(QuaternionD quaternion1, QuaternionD quaternion2, double amount)
        {
            QuaternionD result;
            // This is the same as the ref overload above; a change to one must go into both.
            double invAmount = 1 - amount;
            double dot = quaternion1.x * quaternion2.x + quaternion1.y * quaternion2.y + quaternion1.z * quaternion2.z + quaternion1.w * quaternion2.w;
            if (dot >= 0)
            {
                result.x = invAmount * quaternion1.x + amount * quaternion2.x;
                result.y = invAmount * quaternion1.y + amount * quaternion2.y;
                result.z = invAmount * quaternion1.z + amount * quaternion2.z;
                result.w = invAmount * quaternion1.w + amount * quaternion2.w;
            }
            else
            {
                result.x = invAmount * quaternion1.x - amount * quaternion2.x;
                result.y = invAmount * quaternion1.y - amount * quaternion2.y;
                result.z = invAmount * quaternion1.z - amount * quaternion2.z;
                result.w = invAmount * quaternion1.w - amount * quaternion2.w;
            }
            dot = result.x * result.x + result.y * result.y + result.z * result.z + result.w * result.w;
            dot = 1 / Math.Sqrt(dot);
            result.x *= dot;
            result.y *= dot;
            result.z *= dot;
            result.w *= dot;

            return result;
        }

        #endregion

        #region *(Multiply)

        /// <summary>
        /// Multiplies a quaternion by another.
        /// </summary>
        /// <param name="quaternion1">The first quaternion to multiply.</param>
        /// <param name="quaternion2">The second quaternion to multiply.</param>
        /// <param name="result">When the method completes, contains the multiplication of the two quaternions.</param>
        public static void Multiply(ref QuaternionD quaternion1, ref QuaternionD quaternion2, out QuaternionD result)
        {
            // All eight inputs are copied to locals before result is written, so result may be the
            // same variable as either input, and Delta relies on this. The product is quaternion1
            // * quaternion2 in Hamilton order. That is the opposite of Concatenate and operator *,
            // so a * b with the operator equals Multiply(b, a).
            double x = quaternion1.x;
            double y = quaternion1.y;
            double z = quaternion1.z;
            double w = quaternion1.w;
            double otherX = quaternion2.x;
            double otherY = quaternion2.y;
            double otherZ = quaternion2.z;
            double otherW = quaternion2.w;
            double crossX = (y * otherZ) - (z * otherY);
            double crossY = (z * otherX) - (x * otherZ);
            double crossZ = (x * otherY) - (y * otherX);
            double dot = ((x * otherX) + (y * otherY)) + (z * otherZ);
            result.x = ((x * otherW) + (otherX * w)) + crossX;
            result.y = ((y * otherW) + (otherY * w)) + crossY;
            result.z = ((z * otherW) + (otherZ * w)) + crossZ;
            result.w = (w * otherW) - dot;


        }//Multiply(quaternion1,quaternion2)

        /// <summary>
        /// Multiplies a quaternion by another.
        /// </summary>
        /// <param name="quaternion1">The first quaternion to multiply.</param>
        /// <param name="quaternion2">The second quaternion to multiply.</param>
        /// <returns>The multiplication of the two quaternions.</returns>
        public static QuaternionD Multiply(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            double x = quaternion1.x;
            double y = quaternion1.y;
            double z = quaternion1.z;
            double w = quaternion1.w;
            double otherX = quaternion2.x;
            double otherY = quaternion2.y;
            double otherZ = quaternion2.z;
            double otherW = quaternion2.w;
            double crossX = (y * otherZ) - (z * otherY);
            double crossY = (z * otherX) - (x * otherZ);
            double crossZ = (x * otherY) - (y * otherX);
            double dot = ((x * otherX) + (y * otherY)) + (z * otherZ);
            QuaternionD result;
            result.x = ((x * otherW) + (otherX * w)) + crossX;
            result.y = ((y * otherW) + (otherY * w)) + crossY;
            result.z = ((z * otherW) + (otherZ * w)) + crossZ;
            result.w = (w * otherW) - dot;

            return result;
        }//Multiply(quaternion1,quaternion2)

        /// <summary>
        /// Multiplies a quaternion by a scalar value.
        /// </summary>
        /// <param name="quaternion1">The source quaternion.</param>
        /// <param name="scaleFactor">The scalar value.</param>
        /// <param name="result">When the method completes, contains the result of the multiplication.</param>
        public static void Multiply(ref QuaternionD quaternion1, double scaleFactor, out QuaternionD result)
        {
            // Scaling by a nonzero k keeps the orientation but changes the length. That breaks the
            // unit-length assumption of the vector transforms, Power and ToAxisAngle.
            result.x = quaternion1.x * scaleFactor;
            result.y = quaternion1.y * scaleFactor;
            result.z = quaternion1.z * scaleFactor;
            result.w = quaternion1.w * scaleFactor;
        }//Multiply(quaternion1,double)

        /// <summary>
        /// Multiplies a quaternion by a scalar value.
        /// </summary>
        /// <param name="quaternion1">The source quaternion.</param>
        /// <param name="scaleFactor">The scalar value.</param>
        /// <returns>The result of the multiplication.</returns>
        public static QuaternionD Multiply(QuaternionD quaternion1, double scaleFactor)
        {
            QuaternionD result;
            result.x = quaternion1.x * scaleFactor;
            result.y = quaternion1.y * scaleFactor;
            result.z = quaternion1.z * scaleFactor;
            result.w = quaternion1.w * scaleFactor;

            return result;
        }//Multiply(quaternion1,double)


        #endregion

        #region Normalize

        /// <summary>
        /// <para>Makes this quaternion into a unit quaternion.</para>
        /// <para>这四元数作出了一个统一的四元数。</para>
        /// </summary>
        public void SelfNormalize()
        {
            // A zero length makes factor infinite, and every component becomes NaN because 0 times
            // infinity is NaN. Example: (0, 0, 3, 4) becomes (0, 0, 0.6, 0.8).
            double factor = x * x + y * y + z * z + w * w;

            factor = 1f / Math.Sqrt(factor);

            x *= factor;
            y *= factor;
            z *= factor;
            w *= factor;
        }//Normalize

        /// <summary>
        /// Divides a quaternion by its length.
        /// </summary>
        /// <param name="quaternion">The source quaternion.</param>
        /// <param name="result">When the method completes, contains the normalized quaternion.</param>
        public static void Normalize(ref QuaternionD quaternion, out QuaternionD result)
        {
            // This is the same as SelfNormalize, written to a separate result.
            double factor = quaternion.x * quaternion.x + quaternion.y * quaternion.y + quaternion.z * quaternion.z + quaternion.w * quaternion.w;

            factor = 1f / System.Math.Sqrt(factor);

            result.x = quaternion.x * factor;
            result.y = quaternion.y * factor;
            result.z = quaternion.z * factor;
            result.w = quaternion.w * factor;
        }//Normalize

        /// <summary>
        /// Divides a quaternion by its length.
        /// </summary>
        /// <param name="quaternion">The source quaternion.</param>
        /// <returns>The normalized quaternion.</returns>
        public static QuaternionD Normalize(QuaternionD quaternion)
        {
            // This is the same as the ref overload above.
            double factor = quaternion.x * quaternion.x + quaternion.y * quaternion.y + quaternion.z * quaternion.z + quaternion.w * quaternion.w;

            factor = 1f / Math.Sqrt(factor);

            QuaternionD result;
            result.x = quaternion.x * factor;
            result.y = quaternion.y * factor;
            result.z = quaternion.z * factor;
            result.w = quaternion.w * factor;

            return result;
        }//Normalize


        #endregion

        #region Slerp

        /// <summary>
        /// <para>Performs a spherical linear interpolation between two quaternions.</para>
        /// <para>执行在两个四元数之间的球形线性插值。</para>
        /// </summary>
        /// <param name="quaternion1">The start quaternion.</param>
        /// <param name="quaternion2">The end quaternion.</param>
        /// <param name="amount">The value amount.</param>
        /// <param name="result">When the method completes, contains the spherical linear interpolation of the two quaternions.</param>
        public static void Slerp(ref QuaternionD quaternion1, ref QuaternionD quaternion2, double amount, out QuaternionD result)
        {
            double opposite;
            double invFactor;

            // The inputs are expected to be unit length. A negative dot product flips the weight
            // on quaternion2 so the path follows the shorter arc.
            double dot = quaternion1.x * quaternion2.x + quaternion1.y * quaternion2.y + quaternion1.z * quaternion2.z + quaternion1.w * quaternion2.w;
            bool flag = false;

            if (dot < 0)
            {
                flag = true;
                dot = -dot;
            }

            // Above 0.999999 the angle is so small that sin(acos(dot)) is near zero and dividing
            // by it loses precision. Plain linear weights are used instead, and the result is not
            // renormalized.
            if (dot > 0.999999)
            {
                invFactor = 1f - amount;
                opposite = flag ? -amount : amount;
            }
            else
            {
                // The weights are sin((1 - t) theta) / sin theta and sin(t theta) / sin theta.
                // Example: a dot product of 0 gives theta = pi/2, and at amount 0.5 both weights
                // are sin(pi/4) = 0.7071.
                double acos = System.Math.Acos(dot);
                double invSin = (double)(1.0 / System.Math.Sin(acos));

                invFactor = System.Math.Sin((1.0f - amount) * acos) * invSin;
                opposite = flag ? -System.Math.Sin(amount * acos) * invSin : System.Math.Sin(amount * acos) * invSin;
            }

            result.x = invFactor * quaternion1.x + opposite * quaternion2.x;
            result.y = invFactor * quaternion1.y + opposite * quaternion2.y;
            result.z = invFactor * quaternion1.z + opposite * quaternion2.z;
            result.w = invFactor * quaternion1.w + opposite * quaternion2.w;
        }//Slerp

        /// <summary>
        /// <para>Performs a spherical linear interpolation between two quaternions.</para>
        /// <para>执行在两个四元数之间的球形线性插值。</para>
        /// </summary>
        /// <param name="quaternion1">The start quaternion.</param>
        /// <param name="quaternion2">The end quaternion.</param>
        /// <param name="amount">The value amount.</param>
        /// <returns>The spherical linear interpolation of the two quaternions.</returns>
        public static QuaternionD Slerp(QuaternionD quaternion1, QuaternionD quaternion2, double amount)
        {
            double opposite;
            double invFactor;

            // This is the same as the ref overload above; a change to one must go into both.
            double dot = quaternion1.x * quaternion2.x + quaternion1.y * quaternion2.y + quaternion1.z * quaternion2.z + quaternion1.w * quaternion2.w;
            bool flag = false;

            if (dot < 0)
            {
                flag = true;
                dot = -dot;
            }


            QuaternionD result;
            if (dot > 0.999999)
            {
                invFactor = 1f - amount;
                opposite = flag ? -amount : amount;
            }
            else
            {
                double acos = System.Math.Acos(dot);
                double invSin = (double)(1.0 / System.Math.Sin(acos));

                invFactor = System.Math.Sin((1.0f - amount) * acos) * invSin;
                opposite = flag ? -System.Math.Sin(amount * acos) * invSin : System.Math.Sin(amount * acos) * invSin;
            }

            result.x = invFactor * quaternion1.x + opposite * quaternion2.x;
            result.y = invFactor * quaternion1.y + opposite * quaternion2.y;
            result.z = invFactor * quaternion1.z + opposite * quaternion2.z;
            result.w = invFactor * quaternion1.w + opposite * quaternion2.w;

            return result;
        }//Slerp

        #endregion

        #region Subtract (-)

        /// <summary>
        /// Subtracts a quaternion from another.
        /// </summary>
        /// <param name="quaternion1">The first quaternion.</param>
        /// <param name="quaternion2">The second quaternion.</param>
        /// <param name="result">When the method completes, contains the difference of the two quaternions.</param>
        public static void Subtract(ref QuaternionD quaternion1, ref QuaternionD quaternion2, out QuaternionD result)
        {
            // This is a component-wise difference, not the difference between two rotations;
            // Divide gives that.
            result.x = quaternion1.x - quaternion2.x;
            result.y = quaternion1.y - quaternion2.y;
            result.z = quaternion1.z - quaternion2.z;
            result.w = quaternion1.w - quaternion2.w;
        }//Subtract

        /// <summary>
        /// Subtracts a quaternion from another.
        /// </summary>
        /// <param name="quaternion1">The first quaternion.</param>
        /// <param name="quaternion2">The second quaternion.</param>
        /// <returns>The difference of the two quaternions.</returns>
        public static QuaternionD Subtract(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            QuaternionD result;
            result.x = quaternion1.x - quaternion2.x;
            result.y = quaternion1.y - quaternion2.y;
            result.z = quaternion1.z - quaternion2.z;
            result.w = quaternion1.w - quaternion2.w;

            return result;
        }//Subtract

        /// <summary>
        /// Subtracts a quaternion from another.
        /// </summary>
        /// <param name="quaternion1">The first quaternion.</param>
        /// <param name="quaternion2">The second quaternion.</param>
        /// <returns>The difference of the two quaternions.</returns>
        public static QuaternionD operator -(QuaternionD quaternion1, QuaternionD quaternion2)
        {
            QuaternionD result;
            result.x = quaternion1.x - quaternion2.x;
            result.y = quaternion1.y - quaternion2.y;
            result.z = quaternion1.z - quaternion2.z;
            result.w = quaternion1.w - quaternion2.w;
            return result;
        }//Subtract

        #endregion



        #region To Axis Angle
        /// <summary>
        /// Creates the axis-angle representation of the quaternion.
        /// </summary>
        /// <param name="axis">When the method completes, contains the normalized rotation axis.</param>
        /// <returns>The angle.</returns>
        public double ToAxisAngle(out Vec3DD axis)
        {
            // The quaternion must be unit length; w outside [-1, 1] makes Acos return NaN. The
            // angle 2 acos(w) lies in [0, 2 pi]. Example: (0, 0, 0.7071, 0.7071) gives angle pi/2
            // and axis (0, 0, 1).
            double angle = 2 * System.Math.Acos((double)w);

            // At w = 1 or -1 there is no rotation and the vector part is zero, so the division
            // below would give NaN. UnitY is reported then, as Matrix44D.ToAxisAngle does.
            if (w * w == 1)
            {
                axis = Vec3DD.UnitY;
                return angle;
            }

            // The vector part is sin(angle / 2) times the axis, and sqrt(1 - w*w) is that sine for
            // a unit quaternion. SelfNormalize then absorbs rounding.
            axis.x = x / System.Math.Sqrt((double)1 - w * w);
            axis.y = y / System.Math.Sqrt((double)1 - w * w);
            axis.z = z / System.Math.Sqrt((double)1 - w * w);
            axis.SelfNormalize();

            return angle;
        }
        #endregion

        #region Calculating Quaternion Power

        /// <summary>
        /// <para>This operation raises the value quaternion by a scalar power.</para>
        /// <para>这个操作由标量四次量提升值。</para>
        /// </summary>
        /// <remarks>
        /// <para>Raising a quaternion to a scalar power has particular meaning for rotation interpolation: 
        /// raising a quaternion Q to the power t can be viewed as generating a quaternion which represents 
        /// a fraction (specified by the exponent value) of the rotation represented by the original quaternion. 
        /// For example, if Q represents a 60o rotation about the Y axis, 
        /// then Q^0.5 represents a 30o rotation about the same axis, and Q^0.25 would 
        /// represent a 15o rotation about the Y axis.
        /// </para>
        /// <para>See also GPG4p235-241</para>
        /// </remarks>
        /// <param name="quaternion">The source quaternion.</param>
        /// <param name="t">The scalar power to which the given quaternion is to be raised.</param>
        /// <returns>
        /// <para>When the method completes, contains the quaternion that results from raising the source quaternion to the given power.</para>
        /// </returns>
        public static QuaternionD Power(QuaternionD quaternion, double t)
        {
            // A w within 1e-10 of 1 means the identity for a unit quaternion, and every power of
            // the identity is the identity. sin(halfTheta) would also be near zero below, so the
            // input is returned unchanged.
            if (Math.Abs(quaternion.w - 1.0) < 1e-10)
            {
                return quaternion;
            }
            else
            {
                // The code reads w as cos(halfTheta), so the input must be unit length; w outside
                // [-1, 1] makes Acos return NaN. The axis is recovered by dividing by
                // sin(halfTheta), and the half angle is scaled by t. Example: 60 degrees about Y
                // is (0, 0.5, 0, 0.8660), so halfTheta = pi/6. With t = 0.5 the result is (0,
                // 0.2588, 0, 0.9659), which is 30 degrees about Y.
                double halfTheta = Math.Acos(quaternion.w);
                double invSineHalfTheta = 1 / Math.Sin(halfTheta);

                double x0 = quaternion.x * invSineHalfTheta;
                double y0 = quaternion.y * invSineHalfTheta;
                double z0 = quaternion.z * invSineHalfTheta;
                double ts_h = Math.Sin((double)halfTheta * t);

                return new QuaternionD(
                    x0 * ts_h,
                    y0 * ts_h,
                    z0 * ts_h,
                    Math.Cos((double)halfTheta * t)
                    );
            }
        }//Power

        /// <summary>
        /// <para>This operation raises the value quaternion by a scalar power.</para>
        /// <para>这个操作由标量四次量提升值。</para>
        /// </summary>
        /// <remarks>
        /// <para>Raising a quaternion to a scalar power has particular meaning for rotation interpolation: 
        /// raising a quaternion Q to the power t can be viewed as generating a quaternion which represents 
        /// a fraction (specified by the exponent value) of the rotation represented by the original quaternion. 
        /// For example, if Q represents a 60o rotation about the Y axis, 
        /// then Q^0.5 represents a 30o rotation about the same axis, and Q^0.25 would 
        /// represent a 15o rotation about the Y axis.
        /// </para>
        /// <para>See also GPG4p235-241</para>
        /// </remarks>
        /// <param name="quaternion">The source quaternion.</param>
        /// <param name="t">The scalar power to which the given quaternion is to be raised.</param>
        /// <param name="result">
        /// <para>When the method completes, contains the quaternion that results from raising the source quaternion to the given power.</para>
        /// </param>
        public static void Power(ref QuaternionD quaternion, double t, out QuaternionD result)
        {
            // This is the same as the by-value overload. Every read happens before result is
            // assigned, so result may be the same variable as quaternion.
            if (Math.Abs(quaternion.w - 1.0) < 1e-10)
            {
                result = quaternion;
            }
            else
            {
                double halfTheta = Math.Acos(quaternion.w);
                double invSineHalfTheta = 1 / Math.Sin(halfTheta);

                double x0 = quaternion.x * invSineHalfTheta;
                double y0 = quaternion.y * invSineHalfTheta;
                double z0 = quaternion.z * invSineHalfTheta;
                double ts_h = Math.Sin((double)halfTheta * t);

                result = new QuaternionD(
                    x0 * ts_h,
                    y0 * ts_h,
                    z0 * ts_h,
                    Math.Cos((double)halfTheta * t)
                    );
            }
        }//Power

        /// <summary>
        /// <para>Takes a base quaternion as an input. After the power function has been applied to the
        ///  delta quaternion, the deltas are concatenated to the base quaternion as above</para>
        /// <para>作为一个输入的基本四元数。在电源功能已经应用于该三角洲的四元数，三角洲串联到上述基本四元数</para>
        /// </summary>
        /// <param name="quaternion">
        /// <para>The base quaternion.</para>
        /// </param>
        /// <param name="delta">
        /// <para>The delta quaternion.</para>
        /// </param>
        /// <param name="t">
        /// <para>The scalar power.</para>
        /// </param>
        /// <returns>
        /// <para>The result.</para>
        /// </returns>
        public static QuaternionD Delta(QuaternionD quaternion, QuaternionD delta, double t)
        {
            // delta is a by-value copy, so raising it in place leaves the caller's value alone.
            // Multiply gives quaternion * delta^t in Hamilton order, so when a vector is rotated,
            // delta^t acts first and the base rotation second. Passing quaternion as both input
            // and output works because Multiply reads all inputs before it writes.
            Power(ref delta, t, out delta);
            Multiply(ref quaternion, ref delta, out quaternion);
            return quaternion;
        }//Delta

        /// <summary>
        /// <para>Takes a base quaternion as an input. After the power function has been applied to the 
        /// delta quaternion, the deltas are concatenated to the base quaternion as above.</para>
        /// <para>作为一个输入的基本四元数。在电源功能已经应用于该三角洲的四元数，三角洲串联到上述基本四元数。</para>
        /// </summary>
        /// <param name="quaternion">
        /// <para>The base quaternion.</para>
        /// </param>
        /// <param name="delta">
        /// <para>The delta quaternion.</para>
        /// </param>
        /// <param name="t">
        /// <para>The scalar power.</para>
        /// </param>
        /// <param name="result">
        /// <para>The result</para>
        /// </param>
        public static void Delta(ref QuaternionD quaternion, ref QuaternionD delta, double t, out QuaternionD result)
        {
            QuaternionD quat;
            // The temporary stops Power from overwriting the caller's delta, which is passed by
            // ref.
            Power(ref delta, t, out quat);
            Multiply(ref quaternion, ref quat, out result);
        }//Delta

        #endregion
    }//class QuaternionD
}//namespace SelmeTix
