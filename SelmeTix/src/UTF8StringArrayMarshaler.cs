/*
 * Converts string arrays to and from unmanaged memory as an array of pointers to null-terminated
 * UTF-8 strings. Every block comes from AllocHGlobal, so memory made by CreateNativeArray must go
 * back through FreeNativeArray with the same length. A null string maps to a zero pointer in both
 * directions. A null or empty managed array maps to IntPtr.Zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SelmeTix
{
    public static class UTF8StringArrayMarshaler
    {
        public static unsafe IntPtr CreateNativeArray(string[] managedArray)
        {
            if (managedArray == null || managedArray.Length == 0)
            {
                return IntPtr.Zero;
            }
            // One pointer slot per string, so 3 strings on a 64-bit process take 24 bytes.
            IntPtr nativeArray = Marshal.AllocHGlobal(IntPtr.Size * managedArray.Length);
            for (int i = 0; i < managedArray.Length; i++)
            {
                string text = managedArray[i];
                // A null entry becomes a zero pointer, which FreeNativeArray skips and
                // CreateManagedArray turns back into null.
                if (text == null)
                {
                    ((IntPtr*)nativeArray)[i] = IntPtr.Zero;
                    continue;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // One extra byte for the terminator, so an empty string still gets a 1-byte block
                // holding only the zero.
                IntPtr nativeString = Marshal.AllocHGlobal(bytes.Length + 1);
                if (bytes.Length != 0)
                {
                    fixed (byte* source = &bytes[0])
                    {
                        Buffer.MemoryCopy(source, nativeString.ToPointer(), bytes.Length + 1, bytes.Length);
                    }
                }
                ((byte*)nativeString)[bytes.Length] = 0;
                ((IntPtr*)nativeArray)[i] = nativeString;
            }
            return nativeArray;
        }

        /// <summary>
        /// length must equal the count passed to CreateNativeArray. Zero slots are skipped, and the
        /// pointer array is freed last because the loop reads from it.
        /// </summary>
        public static unsafe void FreeNativeArray(IntPtr nativeArray, int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            if (length == 0 && nativeArray != IntPtr.Zero)
            {
                throw new ArgumentException("A valid array pointer cannot have a length of 0.");
            }
            if (nativeArray == IntPtr.Zero)
            {
                return;
            }
            for (int i = 0; i < length; i++)
            {
                if (((IntPtr*)nativeArray)[i] != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(((IntPtr*)nativeArray)[i]);
                }
            }
            Marshal.FreeHGlobal(nativeArray);
        }

        /// <summary>
        /// Counts bytes up to the first zero byte, which is the UTF-8 byte length of the string.
        /// </summary>
        private unsafe static int StrLen(byte* str)
        {
            if ((void*)str == null)
            {
                return 0;
            }
            int length = 0;
            for (; *str != 0; str++)
            {
                length++;
            }
            return length;
        }

        /// <summary>
        /// Zero slots stay null in the result. A string that contained '\0' before marshaling comes
        /// back cut off at that character, because StrLen stops there.
        /// </summary>
        public static unsafe string[] CreateManagedArray(IntPtr nativeArray, int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            if (length == 0 && nativeArray != IntPtr.Zero)
            {
                throw new ArgumentException("A valid array pointer cannot have a length of 0.");
            }
            if (nativeArray == IntPtr.Zero)
            {
                return null;
            }
            string[] array = new string[length];
            for (int i = 0; i < length; i++)
            {
                if (((IntPtr*)nativeArray)[i] != IntPtr.Zero)
                {
                    array[i] = Encoding.UTF8.GetString((byte*)((IntPtr*)nativeArray)[i], StrLen((byte*)((IntPtr*)nativeArray)[i]));
                }
            }
            return array;
        }
    }
}
