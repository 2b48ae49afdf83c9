/*
 * Extension methods for converting and serializing the library's value types: version
 * normalization, float-to-byte scaling, raw copies from unmanaged memory into managed arrays, and
 * text and binary writers and readers for vectors, quaternions and matrices. The BinaryWriter
 * overloads and the BinaryReader Read methods form matched pairs, so a value written by one is
 * read back by the other only if the types and field order agree.
 */
using System;
using System.IO;

namespace SelmeTix
{
    public static class Extensions
    {
        /// <summary>
        /// Converts build & revision to 0 if either are unused
        /// </summary>
        /// <param name="version">The version to convert</param>
        /// <returns></returns>
        public static System.Version SetUnusedToZero(this System.Version version) 
        {
            if (version.Build == -1)
                return new Version(version.Major, version.Minor, 0, 0);
            else if (version.Revision == -1)
                return new Version(version.Major, version.Minor, version.Build, 0);
            // A version with all four components set is returned as the same instance rather than
            // a new one.
            return version;
        }

        /// <summary>
        /// Converts a normalized float (0-1) to a byte
        /// </summary>
        /// <param name="flt">Float to convert</param>
        /// <returns>Normalized Byte</returns>
        public static byte ToNormalizedByte(this float flt)
        {
            // Out-of-range inputs are clamped first, so -0.5 gives 0 and 2 gives 255.
            if (flt < 0)
            {
                flt = 0f;
            }

            if (flt > 1)
            {
                flt = 1f;
            }

            // The cast truncates rather than rounds, so 0.5 becomes 127.5 and then 127.
            return (byte)(flt * 255);
        }

        /// <summary>
        /// Reads dest.Length consecutive elements starting at src and overwrites dest in place. The
        /// array length alone sets how many are read, so src must point to at least that many
        /// elements of the same type, and an empty array reads nothing. The assembly needs unsafe
        /// code enabled for these pointer loops.
        /// </summary>
        public static unsafe void CopyNativeArray(this uint[] dest, IntPtr src) {
            for (int i = 0; i < dest.Length; i++) {
                dest[i] = *((uint*)src.ToPointer() + i);
            }
        }    

        public static unsafe void CopyNativeArray(this int[] dest, IntPtr src) {
            for (int i = 0; i < dest.Length; i++) {
                // Indexing the typed pointer is the same as adding i and dereferencing, as in the
                // uint overload; each step advances by four bytes.
                dest[i] = ((int*)src.ToPointer())[i];
            }
        }   

        public static unsafe void CopyNativeArray(this ushort[] dest, IntPtr src) {
            for (int i = 0; i < dest.Length; i++) {
                // Pointer arithmetic scales by element size, so element i lies 2*i bytes past src
                // for ushort.
                dest[i] = *((ushort*)src.ToPointer() + i);
            }
        }    

        public static unsafe void CopyNativeArray(this short[] dest, IntPtr src) {
            for (int i = 0; i < dest.Length; i++) {
                dest[i] = ((short*)src.ToPointer())[i];
            }
        }    

        /// <summary>
        /// Here element and byte offsets coincide, so i counts bytes directly.
        /// </summary>
        public static unsafe void CopyNativeArray(this byte[] dest, IntPtr src) {
            for (int i = 0; i < dest.Length; i++) {
                dest[i] = ((byte*)src.ToPointer())[i];
            }
        }    

        /// <summary>
        /// StreamWriter writes each number as text, with a space between the components.
        /// </summary>
        public static void Write(this StreamWriter stream, Vec2DF vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
        }

        /// <summary>
        /// As with Vec2DF, no leading or trailing separator or newline is written, so a caller
        /// building a line-oriented format adds its own line breaks. Floats are formatted through
        /// the writer's format provider, which decides the decimal separator.
        /// </summary>
        public static void Write(this StreamWriter stream, Vec3DF vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
        }

        public static void Write(this StreamWriter stream, Vec4DF vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
            stream.Write(' ');
            stream.Write(vec.w);
        }

        public static void Write(this StreamWriter stream, Vec3DD vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
        }

        public static void Write(this StreamWriter stream, Vec4DD vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
            stream.Write(' ');
            stream.Write(vec.w);
        }

        public static void Write(this StreamWriter stream, Vec2DI vec)
        {
            // Integers print without a decimal separator, so (3, -4) writes "3 -4".
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
        }

        public static void Write(this StreamWriter stream, Vec3DI vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
        }

        public static void Write(this StreamWriter stream, Vec4DI vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
            stream.Write(' ');
            stream.Write(vec.w);
        }

        /// <summary>
        /// Components are written in x, y, z, w order, the same layout as the four-component
        /// vectors.
        /// </summary>
        public static void Write(this StreamWriter stream, Quaternion vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
            stream.Write(' ');
            stream.Write(vec.w);
        }

        public static void Write(this StreamWriter stream, QuaternionD vec)
        {
            stream.Write(vec.x);
            stream.Write(' ');
            stream.Write(vec.y);
            stream.Write(' ');
            stream.Write(vec.z);
            stream.Write(' ');
            stream.Write(vec.w);
        }

        /// <summary>
        /// Each BinaryWriter overload writes raw fixed-size values with no type tag or length, in
        /// little-endian order: 4 bytes per float or int and 8 per double. A Vec2DF therefore takes
        /// 8 bytes, and the reader must know which type comes next.
        /// </summary>
        public static void Write(this BinaryWriter stream, Vec2DF vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
        }

        public static void Write(this BinaryWriter stream, Vec3DF vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
        }

        public static void Write(this BinaryWriter stream, Vec4DF vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
            stream.Write(vec.w);
        }

        /// <summary>
        /// Double vectors take 8 bytes per component, 24 bytes for Vec3DD and 32 for Vec4DD, and
        /// must be read back with the matching double reader rather than the float one.
        /// </summary>
        public static void Write(this BinaryWriter stream, Vec3DD vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
        }

        public static void Write(this BinaryWriter stream, Vec4DD vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
            stream.Write(vec.w);
        }

        public static void Write(this BinaryWriter stream, Vec2DI vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
        }

        public static void Write(this BinaryWriter stream, Vec3DI vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
        }

        public static void Write(this BinaryWriter stream, Vec4DI vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
            stream.Write(vec.w);
        }

        public static void Write(this BinaryWriter stream, Quaternion vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
            stream.Write(vec.w);
        }

        public static void Write(this BinaryWriter stream, QuaternionD vec)
        {
            stream.Write(vec.x);
            stream.Write(vec.y);
            stream.Write(vec.z);
            stream.Write(vec.w);
        }

        /// <summary>
        /// The sixteen elements go out row by row, m11 through m44, 64 bytes in all; a reader must
        /// take them back in the same row order.
        /// </summary>
        public static void Write(this BinaryWriter stream, Matrix44F mat)
        {
            stream.Write(mat.m11);
            stream.Write(mat.m12);
            stream.Write(mat.m13);
            stream.Write(mat.m14);
            stream.Write(mat.m21);
            stream.Write(mat.m22);
            stream.Write(mat.m23);
            stream.Write(mat.m24);
            stream.Write(mat.m31);
            stream.Write(mat.m32);
            stream.Write(mat.m33);
            stream.Write(mat.m34);
            stream.Write(mat.m41);
            stream.Write(mat.m42);
            stream.Write(mat.m43);
            stream.Write(mat.m44);

        }

        /// <summary>
        /// Same row order as the float matrix, but each element is a double, giving 128 bytes.
        /// </summary>
        public static void Write(this BinaryWriter stream, Matrix44D mat)
        {
            stream.Write(mat.m11);
            stream.Write(mat.m12);
            stream.Write(mat.m13);
            stream.Write(mat.m14);
            stream.Write(mat.m21);
            stream.Write(mat.m22);
            stream.Write(mat.m23);
            stream.Write(mat.m24);
            stream.Write(mat.m31);
            stream.Write(mat.m32);
            stream.Write(mat.m33);
            stream.Write(mat.m34);
            stream.Write(mat.m41);
            stream.Write(mat.m42);
            stream.Write(mat.m43);
            stream.Write(mat.m44);
        }

        /// <summary>
        /// Reading past the end of the stream throws EndOfStreamException, and the stream stays
        /// advanced by whatever was already consumed.
        /// </summary>
        public static Vec2DF ReadVec2DF(this BinaryReader stream)
        {
            // C# evaluates arguments left to right, so the first value read becomes the first
            // constructor argument, which keeps the reads in step with the order the writers used.
            return new Vec2DF(
                stream.ReadSingle(),
                stream.ReadSingle());
        }

        public static Vec3DF ReadVec3DF(this BinaryReader stream)
        {
            return new Vec3DF(
                stream.ReadSingle(),
                stream.ReadSingle(),
                stream.ReadSingle());
        }

        public static Vec4DF ReadVec4DF(this BinaryReader stream)
        {
            return new Vec4DF(
                stream.ReadSingle(),
                stream.ReadSingle(),
                stream.ReadSingle(),
                stream.ReadSingle());
        }

        /// <summary>
        /// Reads three 8-byte doubles, pairing with the BinaryWriter Vec3DD overload.
        /// </summary>
        public static Vec3DD ReadVec3DD(this BinaryReader stream)
        {
            return new Vec3DD(
                stream.ReadDouble(),
                stream.ReadDouble(),
                stream.ReadDouble());
        }

        public static Vec4DD ReadVec4DD(this BinaryReader stream)
        {
            return new Vec4DD(
                stream.ReadDouble(),
                stream.ReadDouble(),
                stream.ReadDouble(),
                stream.ReadDouble());
        }

        /// <summary>
        /// Reads 4-byte signed integers, matching the Vec2DI writer.
        /// </summary>
        public static Vec2DI ReadVec2DI(this BinaryReader stream)
        {
            return new Vec2DI(
                stream.ReadInt32(),
                stream.ReadInt32());
        }

        public static Vec3DI ReadVec3DI(this BinaryReader stream)
        {
            return new Vec3DI(
                stream.ReadInt32(),
                stream.ReadInt32(),
                stream.ReadInt32());
        }

        public static Vec4DI ReadVec4DI(this BinaryReader stream)
        {
            return new Vec4DI(
                stream.ReadInt32(),
                stream.ReadInt32(),
                stream.ReadInt32(),
                stream.ReadInt32());
        }

        /// <summary>
        /// Four singles are passed to the constructor in stream order, which is the order the
        /// Quaternion writer emits x, y, z and w.
        /// </summary>
        public static Quaternion ReadQuaternion(this BinaryReader stream)
        {
            return new Quaternion(
                stream.ReadSingle(),
                stream.ReadSingle(),
                stream.ReadSingle(),
                stream.ReadSingle());
        }

        /// <summary>
        /// Takes four 8-byte doubles, 32 bytes in all, pairing with the QuaternionD writer.
        /// </summary>
        public static QuaternionD ReadQuaternionD(this BinaryReader stream, QuaternionD vec)
        {
            return new QuaternionD(
                stream.ReadDouble(),
                stream.ReadDouble(),
                stream.ReadDouble(),
                stream.ReadDouble());
        }
    }
}
