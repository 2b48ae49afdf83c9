using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SelmeTix
{
    /// <summary>
    /// <para>Represents Quaternions in XYZW floating point format. (32-bit)</para>
    /// </summary>
    /// <remarks>
    /// The single precision twin of <see cref="QuaternionD"/>.
    /// </remarks>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Quaternion
    {
        /// <summary>
        /// <para>The coordinates of this quaternion; the W component is the scalar.</para>
        /// </summary>
        [MarshalAs(UnmanagedType.R4)]
        public float x, y, z, w;

        /// <summary>
        /// <para>Initializes a new instance of the Quaternion structure.</para>
        /// </summary>
        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// <para>Creates a new Quaternion from the given yaw, pitch, and roll.</para>
        /// </summary>
        /// <param name="yaw">The yaw angle, in radians, around the Y axis.</param>
        /// <param name="pitch">The pitch angle, in radians, around the X axis.</param>
        /// <param name="roll">The roll angle, in radians, around the Z axis.</param>
        /// <param name="result">When the method completes, contains the created Quaternion.</param>
        public static void CreateFromYawPitchRoll(float yaw, float pitch, float roll, out Quaternion result)
        {
            QuaternionD d;
            QuaternionD.CreateFromYawPitchRoll(yaw, pitch, roll, out d);
            result = new Quaternion((float)d.x, (float)d.y, (float)d.z, (float)d.w);
        }
    }
}
