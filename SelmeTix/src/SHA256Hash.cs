/*
 * Holds a SHA-256 digest as four 64-bit fields and converts it to and from 32-byte arrays,
 * 64-character hex text and a binary stream. All these forms share one byte order: digest byte 0
 * is the lowest byte of m_hash0 and byte 31 is the highest byte of m_hash3. So ToByteArray returns
 * the same bytes the byte constructor took in, and ToString writes hex pairs in that byte order.
 * Hex input goes through TryParseULong, TryParseByte and TryParseDigit. The throwing constructor
 * and TryParse differ only in how they report bad text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelmeTix
{
    public class SHA256Hash
    {
        /// <summary>
        /// Byte length of the digest. The length checks below use the literal 32 for bytes and 64
        /// for hex digits (two per byte) instead.
        /// </summary>
        public const int SHA256Size = 32;
        /// <summary>
        /// m_hash0 holds digest bytes 0–7, m_hash1 bytes 8–15, m_hash2 bytes 16–23 and m_hash3
        /// bytes 24–31, each stored little-endian.
        /// </summary>
        private ulong m_hash0;

        private ulong m_hash1;

        private ulong m_hash2;

        private ulong m_hash3;

        /// <summary>
        /// Leaves all four fields at zero; Deserialize and TryParse create instances this way and
        /// then fill the fields.
        /// </summary>
        public SHA256Hash()
        {
        }

        /// <summary>
        /// Needs exactly 64 hex digits, in either case. Each block of 16 characters fills one
        /// field, and the first bad character throws ArgumentException.
        /// </summary>
        public SHA256Hash(string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException("hex");
            }
            if (hex.Length != 64)
            {
                throw new ArgumentException(string.Format("hex is not the correct length of {0}.", 64), "hex");
            }
            if (!TryParseULong(hex, 0, out m_hash0))
            {
                throw new ArgumentException("Invalid sha256 hash string.", "hex");
            }
            if (!TryParseULong(hex, 16, out m_hash1))
            {
                throw new ArgumentException("Invalid sha256 hash string.", "hex");
            }
            if (!TryParseULong(hex, 32, out m_hash2))
            {
                throw new ArgumentException("Invalid sha256 hash string.", "hex");
            }
            if (!TryParseULong(hex, 48, out m_hash3))
            {
                throw new ArgumentException("Invalid sha256 hash string.", "hex");
            }
        }

        public SHA256Hash(byte[] hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("hash");
            }
            if (hash.Length != 32)
            {
                throw new ArgumentException(string.Format("hash is not the correct length of {0}.", 32), "hash");
            }
            // BinaryReader reads little-endian, so hash[0] becomes the lowest byte of m_hash0;
            // ToByteArray reverses this exactly.
            using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(hash)))
            {
                m_hash0 = binaryReader.ReadUInt64();
                m_hash1 = binaryReader.ReadUInt64();
                m_hash2 = binaryReader.ReadUInt64();
                m_hash3 = binaryReader.ReadUInt64();
            }
        }

        public SHA256Hash(ulong hash0, ulong hash1, ulong hash2, ulong hash3)
        {
            m_hash0 = hash0;
            m_hash1 = hash1;
            m_hash2 = hash2;
            m_hash3 = hash3;
        }

        /// <summary>
        /// Writes the low byte first, so the text follows byte order rather than numeric order; for
        /// example 0x0201 appends "0102000000000000".
        /// </summary>
        private void BuildHashString(ulong hash, StringBuilder bldr)
        {
            bldr.Append(((byte)(hash & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 8) & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 16) & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 24) & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 32) & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 40) & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 48) & 0xFF)).ToString("x2"));
            bldr.Append(((byte)((hash >> 56) & 0xFF)).ToString("x2"));
        }

        /// <summary>
        /// Writes the 8 bytes of one field from offset, low byte first; callers pass offsets 0, 8,
        /// 16 and 24 into a 32-byte array.
        /// </summary>
        private void ToByteArray(ulong hash, byte[] byteArray, int offset)
        {
            byteArray[offset] = (byte)(hash & 0xFF);
            byteArray[offset + 1] = (byte)((hash >> 8) & 0xFF);
            byteArray[offset + 2] = (byte)((hash >> 16) & 0xFF);
            byteArray[offset + 3] = (byte)((hash >> 24) & 0xFF);
            byteArray[offset + 4] = (byte)((hash >> 32) & 0xFF);
            byteArray[offset + 5] = (byte)((hash >> 40) & 0xFF);
            byteArray[offset + 6] = (byte)((hash >> 48) & 0xFF);
            byteArray[offset + 7] = (byte)((hash >> 56) & 0xFF);
        }

        /// <summary>
        /// Allocates a new array on every call, so callers can change the result without touching
        /// this hash.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] array = new byte[32];
            ToByteArray(m_hash0, array, 0);
            ToByteArray(m_hash1, array, 8);
            ToByteArray(m_hash2, array, 16);
            ToByteArray(m_hash3, array, 24);
            return array;
        }

        /// <summary>
        /// BinaryWriter writes each ulong little-endian, so the 32 bytes written equal
        /// ToByteArray(); Deserialize reads them back in the same field order.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(m_hash0);
            writer.Write(m_hash1);
            writer.Write(m_hash2);
            writer.Write(m_hash3);
        }

        /// <summary>
        /// Consumes exactly 32 bytes; a shorter stream makes ReadUInt64 throw EndOfStreamException.
        /// </summary>
        public static SHA256Hash Deserialize(BinaryReader reader)
        {
            return new SHA256Hash
            {
                m_hash0 = reader.ReadUInt64(),
                m_hash1 = reader.ReadUInt64(),
                m_hash2 = reader.ReadUInt64(),
                m_hash3 = reader.ReadUInt64()
            };
        }

        /// <summary>
        /// Always yields 64 lowercase digits, so parsing uppercase text and printing it back gives
        /// the lowercase form.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(64);
            BuildHashString(m_hash0, stringBuilder);
            BuildHashString(m_hash1, stringBuilder);
            BuildHashString(m_hash2, stringBuilder);
            BuildHashString(m_hash3, stringBuilder);
            return stringBuilder.ToString();
        }

        public bool Equals(SHA256Hash otherHash)
        {
            if (otherHash == null)
            {
                return false;
            }
            // No == operator is declared here, so this compares references and skips the field
            // checks for the same instance.
            if (this == otherHash)
            {
                return true;
            }
            return m_hash0 == otherHash.m_hash0 && m_hash1 == otherHash.m_hash1 && m_hash2 == otherHash.m_hash2 && m_hash3 == otherHash.m_hash3;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj == this)
            {
                return true;
            }
            if (obj is SHA256Hash other)
            {
                return m_hash0 == other.m_hash0 && m_hash1 == other.m_hash1 && m_hash2 == other.m_hash2 && m_hash3 == other.m_hash3;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal fields produce equal strings and therefore equal codes, which keeps this
            // consistent with both Equals overloads.
            return ToString().GetHashCode();
        }

        public static SHA256Hash Create(byte[] data)
        {
            using (SHA256Managed hasher = new SHA256Managed())
            {
                return new SHA256Hash(hasher.ComputeHash(data));
            }
        }

        /// <summary>
        /// ComputeHash reads from the stream's current position to its end, so the caller chooses
        /// the start by positioning the stream first.
        /// </summary>
        public static SHA256Hash Create(Stream data)
        {
            using (SHA256Managed hasher = new SHA256Managed())
            {
                return new SHA256Hash(hasher.ComputeHash(data));
            }
        }

        /// <summary>
        /// Applies the same checks as the hex constructor, but returns false with hash set to null
        /// instead of throwing. The fields are parsed straight into the new instance.
        /// </summary>
        public static bool TryParse(string hex, out SHA256Hash hash)
        {
            if (hex == null)
            {
                hash = null;
                return false;
            }
            if (hex.Length != 64)
            {
                hash = null;
                return false;
            }
            hash = new SHA256Hash();
            if (!TryParseULong(hex, 0, out hash.m_hash0))
            {
                hash = null;
                return false;
            }
            if (!TryParseULong(hex, 16, out hash.m_hash1))
            {
                hash = null;
                return false;
            }
            if (!TryParseULong(hex, 32, out hash.m_hash2))
            {
                hash = null;
                return false;
            }
            if (!TryParseULong(hex, 48, out hash.m_hash3))
            {
                hash = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads 16 characters from index, and pair i becomes byte i shifted left by i*8. For
        /// example "0100000000000000" gives 1 and "0001000000000000" gives 256.
        /// </summary>
        private static bool TryParseULong(string str, int index, out ulong value)
        {
            value = 0uL;
            // Rejects a block that would run past the end of the string, before any character is
            // read.
            if (index < 0 || index + 16 > str.Length)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (!TryParseByte(str[index], str[index + 1], out var byteValue))
                {
                    return false;
                }
                value |= (ulong)byteValue << i * 8;
                index += 2;
            }
            return true;
        }

        /// <summary>
        /// The first character is the high nibble. If the second is not a hex digit, value keeps
        /// only the high nibble and false is returned; callers discard the value on false.
        /// </summary>
        private static bool TryParseByte(char digit1, char digit2, out byte value)
        {
            if (TryParseDigit(digit1, out var digitValue))
            {
                value = (byte)(digitValue << 4);
                bool result = TryParseDigit(digit2, out digitValue);
                value |= (byte)(digitValue & 0xF);
                return result;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Accepts 0–9, a–f and A–F; any other character gives false with value 0.
        /// </summary>
        private static bool TryParseDigit(char digit, out byte value)
        {
            switch (digit)
            {
                case '0':
                    value = 0;
                    break;
                case '1':
                    value = 1;
                    break;
                case '2':
                    value = 2;
                    break;
                case '3':
                    value = 3;
                    break;
                case '4':
                    value = 4;
                    break;
                case '5':
                    value = 5;
                    break;
                case '6':
                    value = 6;
                    break;
                case '7':
                    value = 7;
                    break;
                case '8':
                    value = 8;
                    break;
                case '9':
                    value = 9;
                    break;
                case 'A':
                case 'a':
                    value = 10;
                    break;
                case 'B':
                case 'b':
                    value = 11;
                    break;
                case 'C':
                case 'c':
                    value = 12;
                    break;
                case 'D':
                case 'd':
                    value = 13;
                    break;
                case 'E':
                case 'e':
                    value = 14;
                    break;
                case 'F':
                case 'f':
                    value = 15;
                    break;
                default:
                    value = 0;
                    return false;
            }
            return true;
        }
    }
}
