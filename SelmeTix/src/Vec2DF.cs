/*
 * Two-component float vector with arithmetic operators, static helpers, distances, normalization,
 * clamping and random directions. Most operations come in several forms: operators and
 * value-returning statics build a new vector, the ref/out statics write into a caller's variable,
 * and the Self- methods and Clamp change the instance itself. Equality allows a tolerance of
 * 0.0001 per component, which is why GetHashCode returns a constant.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelmeTix
{
    public struct Vec2DF : IEnumerable<float>, IEnumerable
    {
        /// <summary>
        /// Both components 1; as a static readonly struct, mutating methods called on it act on a
        /// copy.
        /// </summary>
        public static readonly Vec2DF One = new Vec2DF(1f, 1f);
        public float x;
        public float y;

        public float LengthSquared => ((x * x) + (y * y));

        public float Length => (float)Math.Sqrt((x * x) + (y * y));

        /// <summary>
        /// Index 0 is x and index 1 is y; any other index throws IndexOutOfRangeException.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return x;
                    case 1:
                        return y;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        x = value;
                        break;
                    case 1:
                        y = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }

        public Vec2DF(float v)
        {
            x = v;
            y = v;
        }

        public Vec2DF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Narrows each double to float, so precision beyond float is lost.
        /// </summary>
        public Vec2DF(double x, double y)
        {
            this.x = (float)x;
            this.y = (float)y;
        }

        public Vec2DF(Vec2DF v)
        {
            x = v.x;
            y = v.y;
        }

        /// <summary>
        /// For anything that is not a Vec2DF, including null, ValueType.Equals returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Vec2DF)
            {
                return Equals((Vec2DF)obj);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Tolerance equality is not transitive: with x values 0, 0.00008 and 0.00016, the first
        /// two match and so do the last two, but the first and third do not.
        /// </summary>
        public bool Equals(Vec2DF v)
        {
            return Math.Abs(x - v.x) <= 0.0001f && Math.Abs(y - v.y) <= 0.0001f;
        }

        public static Vec2DF operator +(Vec2DF v1, Vec2DF v2)
        {
            return new Vec2DF(v1.x + v2.x, v1.y + v2.y);
        }

        public static Vec2DF operator -(Vec2DF v1, Vec2DF v2)
        {
            return new Vec2DF(v1.x - v2.x, v1.y - v2.y);
        }

        /// <summary>
        /// Componentwise, not a dot or cross product: (2,3)·(4,5) gives (8,15).
        /// </summary>
        public static Vec2DF operator *(Vec2DF v1, Vec2DF v2)
        {
            return new Vec2DF(v1.x * v2.x, v1.y * v2.y);
        }

        public static Vec2DF operator /(Vec2DF v1, Vec2DF v2)
        {
            return new Vec2DF(v1.x / v2.x, v1.y / v2.y);
        }

        public static Vec2DF operator +(Vec2DF v, float c)
        {
            return new Vec2DF(v.x + c, v.y + c);
        }

        public static Vec2DF operator -(Vec2DF v, float c)
        {
            return new Vec2DF(v.x - c, v.y - c);
        }

        public static Vec2DF operator *(Vec2DF v, float c)
        {
            return new Vec2DF(v.x * c, v.y * c);
        }

        public static Vec2DF operator /(Vec2DF v, float c)
        {
            return new Vec2DF(v.x / c, v.y / c);
        }

        public static Vec2DF operator -(Vec2DF v)
        {
            return new Vec2DF(-v.x, -v.y);
        }

        public void Negate()
        {
            x = -x;
            y = -y;
        }

        public static Vec2DF operator *(float c, Vec2DF v)
        {
            return new Vec2DF(v.x * c, v.y * c);
        }

        /// <summary>
        /// Divides the scalar by each component: 1 / (2,4) gives (0.5, 0.25), and a zero component
        /// gives infinity.
        /// </summary>
        public static Vec2DF operator /(float c, Vec2DF v)
        {
            return new Vec2DF(c / v.x, c / v.y);
        }

        /// <summary>
        /// The ref/out forms take operands by reference and write into the caller's variable
        /// instead of returning a new struct.
        /// </summary>
        public static void Add(ref Vec2DF v1, ref Vec2DF v2, out Vec2DF result)
        {
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
        }

        public static Vec2DF Add(Vec2DF v1, Vec2DF v2)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
            return result;
        }

        public static void Add(ref Vec2DF v1, float c, out Vec2DF result)
        {
            result.x = v1.x + c;
            result.y = v1.y + c;
        }

        public static Vec2DF Add(Vec2DF v1, float c)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x + c;
            result.y = v1.y + c;
            return result;
        }

        public static void Subtract(ref Vec2DF v1, ref Vec2DF v2, out Vec2DF result)
        {
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
        }

        public static Vec2DF Subtract(Vec2DF v1, Vec2DF v2)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
            return result;
        }

        public static void Subtract(ref Vec2DF v1, float c, out Vec2DF result)
        {
            result.x = v1.x - c;
            result.y = v1.y - c;
        }

        public static Vec2DF Subtract(Vec2DF v1, float c)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x - c;
            result.y = v1.y - c;
            return result;
        }

        public static void Multiply(ref Vec2DF v1, ref Vec2DF v2, out Vec2DF result)
        {
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
        }

        public static Vec2DF Multiply(Vec2DF v1, Vec2DF v2)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
            return result;
        }

        public static void Multiply(ref Vec2DF v1, float c, out Vec2DF result)
        {
            result.x = v1.x * c;
            result.y = v1.y * c;
        }

        public static Vec2DF Multiply(Vec2DF v1, float c)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x * c;
            result.y = v1.y * c;
            return result;
        }

        public static void Divide(ref Vec2DF v1, ref Vec2DF v2, out Vec2DF result)
        {
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
        }

        public static Vec2DF Divide(Vec2DF v1, Vec2DF v2)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
            return result;
        }

        public static void Divide(ref Vec2DF v1, float c, out Vec2DF result)
        {
            result.x = v1.x / c;
            result.y = v1.y / c;
        }

        public static Vec2DF Divide(Vec2DF v1, float c)
        {
            Vec2DF result = default(Vec2DF);
            result.x = v1.x / c;
            result.y = v1.y / c;
            return result;
        }

        public Vec2DF Abs()
        {
            return new Vec2DF(Math.Abs(x), Math.Abs(y));
        }

        public void SelfAbs()
        {
            x = Math.Abs(x);
            y = Math.Abs(y);
        }

        /// <summary>
        /// ^ is the dot product here, the same value as Dot.
        /// </summary>
        public static float operator ^(Vec2DF v1, Vec2DF v2)
        {
            return (v1.x * v2.x) + (v1.y * v2.y);
        }

        public static float Dot(ref Vec2DF v1, ref Vec2DF v2)
        {
            return (v1.x * v2.x) + (v1.y * v2.y);
        }

        public static float Dot(Vec2DF v1, Vec2DF v2)
        {
            return (v1.x * v2.x) + (v1.y * v2.y);
        }

        public static bool operator ==(Vec2DF v1, Vec2DF v2)
        {
            return Math.Abs(v1.x - v2.x) <= 0.0001f && Math.Abs(v1.y - v2.y) <= 0.0001f;
        }

        public static bool operator !=(Vec2DF v1, Vec2DF v2)
        {
            // Exact negation of ==, so the two never agree.
            return Math.Abs(v1.x - v2.x) > 0.0001f || Math.Abs(v1.y - v2.y) > 0.0001f;
        }

        /// <summary>
        /// Skips the square root, so this works for comparing distances: (0,0) to (3,4) gives 25.
        /// </summary>
        public float GetSquaredDistance(ref Vec2DF v)
        {
            float dx = Math.Abs(x - v.x);
            float dy = Math.Abs(y - v.y);
            return (dx * dx) + (dy * dy);
        }

        public float GetSquaredDistance(Vec2DF v)
        {
            float dx = Math.Abs(x - v.x);
            float dy = Math.Abs(y - v.y);
            return (dx * dx) + (dy * dy);
        }

        public float GetDistance(ref Vec2DF v)
        {
            float dx = Math.Abs(x - v.x);
            float dy = Math.Abs(y - v.y);
            return (float)Math.Sqrt((dx * dx) + (dy * dy));
        }

        public float GetDistance(Vec2DF v)
        {
            float dx = Math.Abs(x - v.x);
            float dy = Math.Abs(y - v.y);
            return (float)Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// A zero vector has no direction and yields (0,0) instead of dividing by zero.
        /// </summary>
        public Vec2DF Normalize()
        {
            float length = Length;
            if (length > 0f)
            {
                length = 1f / length;
                return new Vec2DF(x * length, y * length);
            }
            return default(Vec2DF);
        }

        /// <summary>
        /// Returns the length before scaling; a zero vector stays zero and returns 0.
        /// </summary>
        public float SelfNormalize()
        {
            float length = Length;
            if (length > 0f)
            {
                float invLength = 1f / length;
                x *= invLength;
                y *= invLength;
            }
            return length;
        }

        /// <summary>
        /// Draws integer components, which lie in -8192..8191 when Next() is nonnegative, then
        /// normalizes and scales them to length size. Example: rx = 3, ry = 4 gives (0.6,
        /// 0.8)·size. If both draws are 0, the result is (0,0). The lock serializes access to the
        /// shared generator.
        /// </summary>
        public static Vec2DF Random(float size)
        {
            int rx;
            int ry;
            lock (MathHelper.Random)
            {
                rx = (MathHelper.Random.Next() % 16384) - 8192;
                ry = (MathHelper.Random.Next() % 16384) - 8192;
            }
            Vec2DF result = new Vec2DF((float)rx, (float)ry);
            result.SelfNormalize();
            result *= size;
            return result;
        }

        public void Clamp(Vec2DF min, Vec2DF max)
        {
            Clamp(ref min, ref max);
        }

        /// <summary>
        /// Handles each axis separately; the else-if means a value below min is set to min even
        /// when min exceeds max. Example: x = 5 with range 0..3 becomes 3.
        /// </summary>
        public void Clamp(ref Vec2DF min, ref Vec2DF max)
        {
            if (x < min.x)
            {
                x = min.x;
            }
            else if (x > max.x)
            {
                x = max.x;
            }
            if (y < min.y)
            {
                y = min.y;
            }
            else if (y > max.y)
            {
                y = max.y;
            }
        }

        public override int GetHashCode()
        {
            // Equals uses a tolerance, so vectors that compare equal must share one hash code.
            return 0;
        }

        /// <summary>
        /// Yields x then y, matching the indexer order.
        /// </summary>
        public IEnumerator<float> GetEnumerator()
        {
            yield return x;
            yield return y;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
