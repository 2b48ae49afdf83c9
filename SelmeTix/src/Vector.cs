/*
 * Defines two mutable vector value types: an integer 2D vector and a double 3D vector, each with
 * public component fields, an indexer, component-wise arithmetic operators, matching static
 * Add/Subtract/Multiply/Divide methods in by-value and ref/out forms, dot products, distances and
 * enumeration of components. The two types share no state; the only outside state touched is
 * MathHelper.Random, which Vec2DI.Random locks while drawing from it. Vec2DI compares components
 * exactly, while Vec3DD treats components within 1e-4 as equal, which is why its hash code is
 * constant. Vec3DD adds cross products, normalization, clamping and a cube-to-sphere mapping with
 * an iterative inverse. The ^ (dot) and | (cross) operators have lower C# precedence than
 * arithmetic and ==, so mixed expressions need parentheses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelmeTix
{
    #region Vec2DI

    ///<summary>
    /// 单精度整形二维向量，ISO PRF1003.2
    ///</summary> 
    public struct Vec2DI : IEnumerable<int>
    {
        #region Fields
        /// <summary>X分量</summary>
        public int x;
        /// <summary>Y分量</summary>
        public int y;

        #endregion
        #region Constants

        /// <summary>单位向量</summary>
        public static readonly Vec2DI One = new Vec2DI(1, 1);

        #endregion
        #region Properties
        /// <summary>返回长度的平方</summary>
        public int LengthSquared => x * x + y * y;
        /// <summary>返回长度</summary>
        public int Length => (int)Math.Sqrt(x * x + y * y);
        /// <summary>索引访问</summary>
        public int this[int index] {
            // Only 0 and 1 are valid; any other index, negatives included, throws
            // IndexOutOfRangeException rather than wrapping or clamping.
            get {
                switch (index) {
                    case 0:
                        return x;
                    case 1:
                        return y;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            // Same index rule as the getter; the write changes this instance in place, so it only
            // has an effect on a variable, not on a temporary copy.
            set {
                switch (index) {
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

        #endregion
        #region Constructors

        /// <summary>单一值建构</summary> 
        /// <param name="v">初始化值</param>
        public Vec2DI(int v)
        {
            // Both components get the same value, so new Vec2DI(3) is (3, 3) and new Vec2DI(1)
            // equals Vec2DI.One.
            x = v;
            y = v;
        }
        /// <summary>以指定值建构</summary> 
        /// <param name="x">x分量初始化值</param>
        /// <param name="y">y分量初始化值</param>
        public Vec2DI(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        /// <summary>复制建构</summary> 
        /// <param name="v">另一个向量</param>
        public Vec2DI(Vec2DI v)
        {
            // Struct assignment already copies both fields, so this constructor gives the same
            // result as plain assignment.
            x = v.x;
            y = v.y;
        }

        #endregion
        #region Public Methods
        public override bool Equals(object obj)
        {
            // A boxed Vec2DI is unboxed and compared exactly by component; anything else, null
            // included, goes to ValueType.Equals, which returns false for an object of another
            // type.
            if (obj is Vec2DI) return Equals((Vec2DI)obj);
            return base.Equals(obj);
        }
        public bool Equals(Vec2DI v)
        {
            // Exact integer comparison, so it agrees with == and != and with the hash code.
            return x == v.x && y == v.y;
        }

        #endregion
        #region Public static Methods

        #region c = a + b / c = a - b / c = a * b / c = a / b

        /// <summary>向量加法操作 向量 + 向量</summary>
        [MethodImpl(256)]
        public static Vec2DI operator +(Vec2DI v1, Vec2DI v2) => new Vec2DI(v1.x + v2.x, v1.y + v2.y);

        /// <summary>向量减法操作 向量 - 向量</summary>
        [MethodImpl(256)]
        public static Vec2DI operator -(Vec2DI v1, Vec2DI v2) => new Vec2DI(v1.x - v2.x, v1.y - v2.y);

        /// <summary>基元乘法操作 向量 * 向量</summary>
        [MethodImpl(256)]
        public static Vec2DI operator *(Vec2DI v1, Vec2DI v2) => new Vec2DI(v1.x * v2.x, v1.y * v2.y);

        /// <summary>基元除法操作 向量 / 向量</summary>
        [MethodImpl(256)]
        public static Vec2DI operator /(Vec2DI v1, Vec2DI v2) => new Vec2DI(v1.x / v2.x, v1.y / v2.y);

        /// <summary>向量加法操作 向量 + 整数</summary>
        [MethodImpl(256)]
        public static Vec2DI operator +(Vec2DI v, int c) => new Vec2DI(v.x + c, v.y + c);

        /// <summary>向量减法操作 向量 - 整数</summary>
        [MethodImpl(256)]
        public static Vec2DI operator -(Vec2DI v, int c) => new Vec2DI(v.x - c, v.y - c);

        /// <summary>基元乘法操作 向量 * 整数</summary>
        [MethodImpl(256)]
        public static Vec2DI operator *(Vec2DI v, int c) => new Vec2DI(v.x * c, v.y * c);

        /// <summary>基元除法操作 向量 / 整数</summary>
        [MethodImpl(256)]
        public static Vec2DI operator /(Vec2DI v, int c) => new Vec2DI(v.x / c, v.y / c);
        #endregion
        /// <summary>向量取反</summary>
        [MethodImpl(256)]
        public static Vec2DI operator -(Vec2DI v) => new Vec2DI(-v.x, -v.y);

        /// <summary>向量自身取反</summary>
        [MethodImpl(256)]
        public void Negate()
        {
            // Changes this instance, unlike unary minus, which returns a new vector; negating
            // int.MinValue leaves it as int.MinValue in an unchecked context and throws
            // OverflowException in a checked one.
            x = -x;
            y = -y;
        }

        /// <summary>整数乘法操作 整数 * 向量</summary>
        [MethodImpl(256)]
        public static Vec2DI operator *(int c, Vec2DI v) => new Vec2DI(v.x * c, v.y * c);

        /// <summary>整数除法操作 整数 / 向量</summary>
        [MethodImpl(256)]
        public static Vec2DI operator /(int c, Vec2DI v) => new Vec2DI(c / v.x, c / v.y);

        #region Add/Subtract/Multiply/Divide
        /// <summary>
        /// The ref/out forms avoid copying the arguments. Each result component depends only on the
        /// same component of the inputs, so one variable may serve as both v1 and result: Add(ref
        /// a, ref b, out a) leaves a holding a + b.
        /// </summary>
        [MethodImpl(256)]
        public static void Add(ref Vec2DI v1, ref Vec2DI v2, out Vec2DI result)
        {
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
        }
        /// <summary>
        /// Same result as operator +; the local must have both fields assigned before it is
        /// returned, since it starts unassigned.
        /// </summary>
        [MethodImpl(256)]
        public static Vec2DI Add(Vec2DI v1, Vec2DI v2)
        {
            Vec2DI result;
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
            return result;
        }

        /// <summary>
        /// Adds the same scalar to both components: (2, 5) with c = 3 gives (5, 8).
        /// </summary>
        [MethodImpl(256)]
        public static void Add(ref Vec2DI v1, int c, out Vec2DI result)
        {
            result.x = v1.x + c;
            result.y = v1.y + c;
        }
        [MethodImpl(256)]
        public static Vec2DI Add(Vec2DI v1, int c)
        {
            Vec2DI result;
            result.x = v1.x + c;
            result.y = v1.y + c;
            return result;
        }

        /// <summary>
        /// Order matters: v1 minus v2, so (5, 1) and (2, 4) give (3, -3).
        /// </summary>
        [MethodImpl(256)]
        public static void Subtract(ref Vec2DI v1, ref Vec2DI v2, out Vec2DI result)
        {
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
        }
        [MethodImpl(256)]
        public static Vec2DI Subtract(Vec2DI v1, Vec2DI v2)
        {
            Vec2DI result;
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
            return result;
        }

        /// <summary>
        /// Subtracts c from each component: (5, 1) with c = 2 gives (3, -1).
        /// </summary>
        [MethodImpl(256)]
        public static void Subtract(ref Vec2DI v1, int c, out Vec2DI result)
        {
            result.x = v1.x - c;
            result.y = v1.y - c;
        }
        [MethodImpl(256)]
        public static Vec2DI Subtract(Vec2DI v1, int c)
        {
            Vec2DI result;
            result.x = v1.x - c;
            result.y = v1.y - c;
            return result;
        }

        /// <summary>
        /// Component-wise product, not a dot product: (2, 3) and (4, 5) give (8, 15), while Dot or
        /// ^ would give the scalar 23.
        /// </summary>
        [MethodImpl(256)]
        public static void Multiply(ref Vec2DI v1, ref Vec2DI v2, out Vec2DI result)
        {
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
        }
        [MethodImpl(256)]
        public static Vec2DI Multiply(Vec2DI v1, Vec2DI v2)
        {
            Vec2DI result;
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
            return result;
        }

        /// <summary>
        /// Products beyond the int range wrap in an unchecked context and throw OverflowException
        /// in a checked one; the same holds for every int multiply and add in this type.
        /// </summary>
        [MethodImpl(256)]
        public static void Multiply(ref Vec2DI v1, int c, out Vec2DI result)
        {
            result.x = v1.x * c;
            result.y = v1.y * c;
        }
        [MethodImpl(256)]
        public static Vec2DI Multiply(Vec2DI v1, int c)
        {
            Vec2DI result;
            result.x = v1.x * c;
            result.y = v1.y * c;
            return result;
        }

        /// <summary>
        /// Integer division truncates toward zero per component, so (7, -7) divided by (2, 2) gives
        /// (3, -3); a zero component in v2 throws DivideByZeroException.
        /// </summary>
        [MethodImpl(256)]
        public static void Divide(ref Vec2DI v1, ref Vec2DI v2, out Vec2DI result)
        {
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
        }
        [MethodImpl(256)]
        public static Vec2DI Divide(Vec2DI v1, Vec2DI v2)
        {
            Vec2DI result;
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
            return result;
        }

        /// <summary>
        /// A zero c throws DivideByZeroException; otherwise (9, -9) divided by 4 gives (2, -2).
        /// </summary>
        [MethodImpl(256)]
        public static void Divide(ref Vec2DI v1, int c, out Vec2DI result)
        {
            result.x = v1.x / c;
            result.y = v1.y / c;
        }
        [MethodImpl(256)]
        public static Vec2DI Divide(Vec2DI v1, int c)
        {
            Vec2DI result;
            result.x = v1.x / c;
            result.y = v1.y / c;
            return result;
        }
        #endregion
        /// <summary>返回绝对值的新向量</summary>
        [MethodImpl(256)]
        public Vec2DI Abs() => new Vec2DI(Math.Abs(x), Math.Abs(y));

        /// <summary>自身绝对值</summary>
        [MethodImpl(256)]
        public void SelfAbs()
        {
            // In-place counterpart of Abs. Math.Abs throws OverflowException for int.MinValue, and
            // since x is written before y is read, a throw on y leaves x already updated.
            x = Math.Abs(x);
            y = Math.Abs(y);
        }

        /// <summary>点乘运算</summary>
        [MethodImpl(256)]
        public static int operator ^(Vec2DI v1, Vec2DI v2) => v1.x * v2.x + v1.y * v2.y;
        /// <summary>点乘运算</summary> // 温馨提示：向量乘法采用dot表示比较好，std::dot( ) / __hlsl_dot( )
        [MethodImpl(256)]
        public static int Dot(ref Vec2DI v1, ref Vec2DI v2) => v1.x * v2.x + v1.y * v2.y;
        /// <summary>点乘运算</summary> // 温馨提示：向量乘法采用dot表示比较好，std::dot( ) / __hlsl_dot( )
        [MethodImpl(256)]
        public static int Dot(Vec2DI v1, Vec2DI v2) => v1.x * v2.x + v1.y * v2.y;

        #region operator ==
        /// <summary>相等比较</summary>
        [MethodImpl(256)]
        public static bool operator ==(Vec2DI v1, Vec2DI v2) => v1.x == v2.x && v1.y == v2.y;

        /// <summary>不等比较</summary>
        [MethodImpl(256)]
        public static bool operator !=(Vec2DI v1, Vec2DI v2) => v1.x != v2.x || v1.y != v2.y;
        #endregion

        /// <summary>获取当前向量与另外一个向量的欧几里得距离的平方</summary>
        [MethodImpl(256)]
        public int GetSquaredDistance(ref Vec2DI v)
        {
            // Squares the component differences: from (1, 2) to (4, 6) dx = 3, dy = 4 and the
            // result is 25. Math.Abs throws OverflowException if a difference equals int.MinValue,
            // and a sum beyond the int range wraps in an unchecked context.
            int dx = Math.Abs(x - v.x);
            int dy = Math.Abs(y - v.y);
            return dx * dx + dy * dy;
        }
        /// <summary>获取当前向量与另外一个向量的欧几里得距离的平方</summary>
        [MethodImpl(256)]
        public int GetSquaredDistance(Vec2DI v)
        {
            // Same computation as the ref overload, with v passed by value.
            int dx = Math.Abs(x - v.x);
            int dy = Math.Abs(y - v.y);
            return dx * dx + dy * dy;
        }

        /// <summary>获取当前向量与另外一个向量的欧几里得距离，无法简化运算速度，无法计算曼哈顿（棋盘）距离</summary>
        [MethodImpl(256)]
        public int GetDistance(ref Vec2DI v)
        {
            // The square root is truncated to int, as in Length: (0, 0) to (1, 1) has true
            // distance 1.414 and returns 1, while (1, 2) to (4, 6) returns exactly 5.
            int dx = Math.Abs(x - v.x);
            int dy = Math.Abs(y - v.y);
            return (int)Math.Sqrt(dx * dx + dy * dy);
        }
        /// <summary>获取当前向量与另外一个向量的欧几里得距离，无法简化运算速度，无法计算曼哈顿（棋盘）距离</summary>
        [MethodImpl(256)]
        public int GetDistance(Vec2DI v)
        {
            // Same computation as the ref overload, with v passed by value.
            int dx = Math.Abs(x - v.x);
            int dy = Math.Abs(y - v.y);
            return (int)Math.Sqrt(dx * dx + dy * dy);
        }

        #region Valuation of 3 Kinds
        /// <summary>生成分量为随机数的新向量</summary>
        public static Vec2DI Random()
        {
            // Both components come from Random.Next, so each lies in [0, int.MaxValue), and
            // negatives never occur. One generator serves every call.
            lock (MathHelper.Random)
            {
                return new Vec2DI(MathHelper.Random.Next(), MathHelper.Random.Next());
            }
        }
#endregion

#endregion
#region Object Overrides
        public override int GetHashCode()
        {
            // Uses ValueType.GetHashCode, which works from the field values, so two vectors equal
            // under this type's exact Equals get the same hash code.
            return base.GetHashCode();
        }
#endregion
#region IEnumerable Members
        public IEnumerator<int> GetEnumerator()
        {
            // Yields x and then y, the same order as the indexer. Because this is an iterator in a
            // struct, it works on a copy of the vector taken when GetEnumerator is called, so
            // later changes to the original are not seen.
            yield return x;
            yield return y;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path forwards to the generic enumerator, so both give the same two
            // values, boxed when read as object.
            return GetEnumerator();
        }
#endregion
    }
    #endregion
    #region Vec3DD

    ///<summary>
    /// 双精度浮点三维向量，ISO PRF1003.2
    ///</summary> 
    public struct Vec3DD : IEnumerable<double>
    {
#region Fields
        /// <summary>X分量</summary>
        public double x;
        /// <summary>Y分量</summary>
        public double y;
        /// <summary>Z分量</summary>
        public double z;

#endregion
#region Constants
        /// <summary>单位向量</summary>
        public static readonly Vec3DD One = new Vec3DD(1f, 1f, 1f);
        /// <summary>沿X轴偏移的单位向量X轴的正向对应的单位位移向量</summary>
        public static readonly Vec3DD UnitX = new Vec3DD(1f, 0f, 0f);
        /// <summary>沿Y轴偏移的单位向量Y轴的正向对应的单位位移向量</summary>
        public static readonly Vec3DD UnitY = new Vec3DD(0f, 1f, 0f);
        /// <summary>沿Z轴偏移的单位向量Z轴的正向对应的单位位移向量</summary>
        public static readonly Vec3DD UnitZ = new Vec3DD(0f, 0f, 1f);
        /// <summary>左手笛卡尔坐标前向平移单位向量，对应z轴正方向，UnitZ</summary>
        public static readonly Vec3DD Forward = new Vec3DD(0f, 0f, 1f);
        /// <summary>左手笛卡尔坐标右侧平移单位向量，对应x轴正方向，UnitX</summary>
        public static readonly Vec3DD Right = new Vec3DD(1f, 0f, 0f);
        /// <summary>左手笛卡尔坐标上侧平移单位向量，对应Y轴正方向，UnitY</summary>
        public static readonly Vec3DD Up = new Vec3DD(0f, 1f, 0f);

#endregion
#region Properties
        /// <summary>返回长度的平方(HLSL)</summary>
        public double LengthSquared => x * x + y * y + z * z;
        /// <summary>返回长度(HLSL)</summary>
        public double Length => Math.Sqrt(x * x + y * y + z * z);
        /// <summary>索引访问</summary>
        public double this[int index] {
            // Indices 0, 1 and 2 map to x, y and z; anything else throws IndexOutOfRangeException.
            get {
                switch (index) {
                    case 0:
                        return x;
                    case 1:
                        return y;
                    case 2:
                        return z;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            // Same index rule as the getter; the write changes this instance in place.
            set {
                switch (index) {
                    case 0:
                        x = value;
                        break;
                    case 1:
                        y = value;
                        break;
                    case 2:
                        z = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }

#endregion
#region Constructors

        /// <summary>单一值建构</summary> 
        /// <param name="v">初始化值</param>
        public Vec3DD(double v)
        {
            // All three components get v, so new Vec3DD(1) equals Vec3DD.One.
            x = v;
            y = v;
            z = v;
        }
        /// <summary>以指定值建构</summary> 
        /// <param name="x">x分量初始化值</param>
        /// <param name="y">y分量初始化值</param>
        /// <param name="z">z分量初始化值</param>
        public Vec3DD(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        /// <summary>以指定值建构</summary> 
        /// <param name="v">以长度为3的序列建构</param>
        public Vec3DD(Vec3DD v)
        {
            // Struct assignment already copies the three fields, so this gives the same result as
            // plain assignment.
            x = v.x;
            y = v.y;
            z = v.z;
        }
        /// <summary>以指定值建构</summary>
        /// <param name="v">以长度为3的序列建构</param>
        public Vec3DD(ref Vec3DD v)
        {
            // Taking v by ref avoids copying the 24-byte argument; the resulting vector is the
            // same as with the by-value constructor.
            x = v.x;
            y = v.y;
            z = v.z;
        }
        /// <summary>以指定值建构</summary> 
        /// <param name="v">以长度为3的序列建构</param>
        public Vec3DD(Vec3DF v)
        {
            // Copies the three components of a Vec3DF, each converted implicitly to double.
            x = v.x;
            y = v.y;
            z = v.z;
        }
        /// <summary>以指定值建构</summary>
        /// <param name="v">以长度为3的序列建构</param>
        public Vec3DD(ref Vec3DF v)
        {
            // By-ref form of the Vec3DF conversion, with the same result.
            x = v.x;
            y = v.y;
            z = v.z;
        }
        /// <summary>以指定向量与z属性值建构</summary>
        public Vec3DD(Vec2DF v, double z)
        {
            // x and y come from v, and z comes from the separate argument, so a Vec2DF of (1, 2)
            // with z = 5 gives (1, 2, 5).
            x = v.x;
            y = v.y;
            this.z = z;
        }

#endregion
#region Public Methods
        public override bool Equals(object obj)
        {
            // A boxed Vec3DD is compared with the 1e-4 tolerance; anything else, null included,
            // goes to ValueType.Equals, which returns false for an object of another type.
            if (obj is Vec3DD) return Equals((Vec3DD)obj);
            return base.Equals(obj);
        }
        /// <summary>
        /// Each component may differ by at most 1e-4: (1, 2, 3) equals (1.00005, 2, 3) but not
        /// (1.0002, 2, 3). The tolerance is absolute, so it does not scale with magnitude, and a
        /// NaN component makes the result false even against the same vector.
        /// </summary>
        public bool Equals(Vec3DD v) =>
            Math.Abs(x - v.x) <= 1e-4 &&
            Math.Abs(y - v.y) <= 1e-4 &&
            Math.Abs(z - v.z) <= 1e-4;

#endregion
#region Public static Methods

#region c = a + b / c = a - b / c = a * b / c = a / b
        /// <summary>向量加法操作 向量 + 向量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator +(Vec3DD v1, Vec3DD v2) => new Vec3DD(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);

        /// <summary>向量减法操作 向量 - 向量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator -(Vec3DD v1, Vec3DD v2) => new Vec3DD(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);

        /// <summary>基元乘法操作 向量 * 向量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator *(Vec3DD v1, Vec3DD v2) => new Vec3DD(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);

        /// <summary>基元除法操作 向量 / 向量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator /(Vec3DD v1, Vec3DD v2) => new Vec3DD(v1.x / v2.x, v1.y / v2.y, v1.z / v2.z);

        /// <summary>向量加法操作 向量 + 标量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator +(Vec3DD v, double c) => new Vec3DD(v.x + c, v.y + c, v.z + c);

        /// <summary>向量减法操作 向量 - 标量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator -(Vec3DD v, double c) => new Vec3DD(v.x - c, v.y - c, v.z - c);

        /// <summary>基元乘法操作 向量 * 标量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator *(Vec3DD v, double c) => new Vec3DD(v.x * c, v.y * c, v.z * c);

        /// <summary>基元除法操作 向量 / 标量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator /(Vec3DD v, double c) => new Vec3DD(v.x / c, v.y / c, v.z / c);
#endregion
        /// <summary>向量取反</summary>
        [MethodImpl(256)]
        public static Vec3DD operator -(Vec3DD v) => new Vec3DD(-v.x, -v.y, -v.z);

        /// <summary>向量自身取反</summary>
        [MethodImpl(256)]
        public void Negate()
        {
            // Changes this instance, unlike unary minus, which returns a new vector.
            x = -x;
            y = -y;
            z = -z;
        }

        /// <summary>标量乘法操作 标量 * 向量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator *(double c, Vec3DD v) => new Vec3DD(v.x * c, v.y * c, v.z * c);

        /// <summary>标量除法操作 标量 / 向量</summary>
        [MethodImpl(256)]
        public static Vec3DD operator /(double c, Vec3DD v) => new Vec3DD(c / v.x, c / v.y, c / v.z);

#region Add/Subtract/Multiply/Divide
        /// <summary>
        /// The ref/out forms avoid copying the 24-byte arguments. Each result component depends
        /// only on the same input component, so one variable may serve as both v1 and result.
        /// </summary>
        [MethodImpl(256)]
        public static void Add(ref Vec3DD v1, ref Vec3DD v2, out Vec3DD result)
        {
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
            result.z = v1.z + v2.z;
        }
        /// <summary>
        /// Same result as operator +; the local must have all three fields assigned before it is
        /// returned.
        /// </summary>
        [MethodImpl(256)]
        public static Vec3DD Add(Vec3DD v1, Vec3DD v2)
        {
            Vec3DD result;
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
            result.z = v1.z + v2.z;
            return result;
        }

        /// <summary>
        /// Adds c to every component: (1, 2, 3) with c = 0.5 gives (1.5, 2.5, 3.5).
        /// </summary>
        [MethodImpl(256)]
        public static void Add(ref Vec3DD v1, double c, out Vec3DD result)
        {
            result.x = v1.x + c;
            result.y = v1.y + c;
            result.z = v1.z + c;
        }
        [MethodImpl(256)]
        public static Vec3DD Add(Vec3DD v1, double c)
        {
            Vec3DD result;
            result.x = v1.x + c;
            result.y = v1.y + c;
            result.z = v1.z + c;
            return result;
        }

        /// <summary>
        /// Order matters: v1 minus v2 per component.
        /// </summary>
        [MethodImpl(256)]
        public static void Subtract(ref Vec3DD v1, ref Vec3DD v2, out Vec3DD result)
        {
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
            result.z = v1.z - v2.z;
        }
        [MethodImpl(256)]
        public static Vec3DD Subtract(Vec3DD v1, Vec3DD v2)
        {
            Vec3DD result;
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
            result.z = v1.z - v2.z;
            return result;
        }

        /// <summary>
        /// Subtracts c from every component.
        /// </summary>
        [MethodImpl(256)]
        public static void Subtract(ref Vec3DD v1, double c, out Vec3DD result)
        {
            result.x = v1.x - c;
            result.y = v1.y - c;
            result.z = v1.z - c;
        }
        [MethodImpl(256)]
        public static Vec3DD Subtract(Vec3DD v1, double c)
        {
            Vec3DD result;
            result.x = v1.x - c;
            result.y = v1.y - c;
            result.z = v1.z - c;
            return result;
        }

        /// <summary>
        /// Component-wise product, not a dot or cross product: (1, 2, 3) and (4, 5, 6) give (4, 10,
        /// 18), while Dot would give 32.
        /// </summary>
        [MethodImpl(256)]
        public static void Multiply(ref Vec3DD v1, ref Vec3DD v2, out Vec3DD result)
        {
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
            result.z = v1.z * v2.z;
        }
        [MethodImpl(256)]
        public static Vec3DD Multiply(Vec3DD v1, Vec3DD v2)
        {
            Vec3DD result;
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
            result.z = v1.z * v2.z;
            return result;
        }

        /// <summary>
        /// Scales every component by c; the same as operator * in either operand order.
        /// </summary>
        [MethodImpl(256)]
        public static void Multiply(ref Vec3DD v1, double c, out Vec3DD result)
        {
            result.x = v1.x * c;
            result.y = v1.y * c;
            result.z = v1.z * c;
        }
        [MethodImpl(256)]
        public static Vec3DD Multiply(Vec3DD v1, double c)
        {
            Vec3DD result;
            result.x = v1.x * c;
            result.y = v1.y * c;
            result.z = v1.z * c;
            return result;
        }

        /// <summary>
        /// Double division never throws: a zero component in v2 gives positive or negative
        /// infinity, or NaN when the matching v1 component is also zero.
        /// </summary>
        [MethodImpl(256)]
        public static void Divide(ref Vec3DD v1, ref Vec3DD v2, out Vec3DD result)
        {
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
            result.z = v1.z / v2.z;
        }
        [MethodImpl(256)]
        public static Vec3DD Divide(Vec3DD v1, Vec3DD v2)
        {
            Vec3DD result;
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
            result.z = v1.z / v2.z;
            return result;
        }

        /// <summary>
        /// A zero c gives infinities or NaN per component rather than an exception.
        /// </summary>
        [MethodImpl(256)]
        public static void Divide(ref Vec3DD v1, double c, out Vec3DD result)
        {
            result.x = v1.x / c;
            result.y = v1.y / c;
            result.z = v1.z / c;
        }
        [MethodImpl(256)]
        public static Vec3DD Divide(Vec3DD v1, double c)
        {
            Vec3DD result;
            result.x = v1.x / c;
            result.y = v1.y / c;
            result.z = v1.z / c;
            return result;
        }
#endregion
        /// <summary>返回绝对值的新向量</summary>
        [MethodImpl(256)]
        public Vec3DD Abs() => new Vec3DD(Math.Abs(x), Math.Abs(y), Math.Abs(z));

        /// <summary>自身绝对值</summary>
        [MethodImpl(256)]
        public void SelfAbs()
        {
            // In-place counterpart of Abs; negative zero becomes positive zero and NaN stays NaN.
            x = Math.Abs(x);
            y = Math.Abs(y);
            z = Math.Abs(z);
        }

        /// <summary>点乘运算</summary>
        [MethodImpl(256)]
        public static double operator ^(Vec3DD v1, Vec3DD v2) => v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
        /// <summary>点乘运算</summary> // 温馨提示：向量乘法采用dot表示比较好，std::dot( ) / __hlsl_dot( )
        [MethodImpl(256)]
        public static double Dot(ref Vec3DD v1, ref Vec3DD v2) => v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
        /// <summary>点乘运算</summary> // 温馨提示：向量乘法采用dot表示比较好，std::dot( ) / __hlsl_dot( )
        [MethodImpl(256)]
        public static double Dot(Vec3DD v1, Vec3DD v2) => v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;

        /// <summary>叉乘运算</summary>
        [MethodImpl(256)]
        public static Vec3DD operator |(Vec3DD v1, Vec3DD v2) => new Vec3DD(v1.y * v2.z - v1.z * v2.y, v1.z * v2.x - v1.x * v2.z, v1.x * v2.y - v1.y * v2.x);
        /// <summary>叉乘运算</summary>
        [MethodImpl(256)]
        public static void Cross(ref Vec3DD v1, ref Vec3DD v2, out Vec3DD result) => result = new Vec3DD(v1.y * v2.z - v1.z * v2.y, v1.z * v2.x - v1.x * v2.z, v1.x * v2.y - v1.y * v2.x);
        /// <summary>叉乘运算</summary>
        [MethodImpl(256)]
        public static Vec3DD Cross(Vec3DD v1, Vec3DD v2) => new Vec3DD(v1.y * v2.z - v1.z * v2.y, v1.z * v2.x - v1.x * v2.z, v1.x * v2.y - v1.y * v2.x);
#region operator ==
        /// <summary>相等比较</summary>
        [MethodImpl(256)]
        public static bool operator ==(Vec3DD v1, Vec3DD v2) =>
            Math.Abs(v1.x - v2.x) <= 1e-4 &&
            Math.Abs(v1.y - v2.y) <= 1e-4 &&
            Math.Abs(v1.z - v2.z) <= 1e-4;

        /// <summary>不等比较</summary>
        [MethodImpl(256)]
        public static bool operator !=(Vec3DD v1, Vec3DD v2) =>
            Math.Abs(v1.x - v2.x) > 1e-4 ||
            Math.Abs(v1.y - v2.y) > 1e-4 ||
            Math.Abs(v1.z - v2.z) > 1e-4;
#endregion

        /// <summary>获取当前向量与另外一个向量的欧几里得距离的平方</summary>
        [MethodImpl(256)]
        public double GetSquaredDistance(ref Vec3DD v)
        {
            // Squaring removes the sign, so the result needs no square root: from (1, 2, 3) to (4,
            // 6, 3) it is 9 + 16 + 0 = 25, which can be compared directly with a squared radius.
            double dx = Math.Abs(x - v.x);
            double dy = Math.Abs(y - v.y);
            double dz = Math.Abs(z - v.z);
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>获取当前向量与另外一个向量的欧几里得距离的平方</summary>
        [MethodImpl(256)]
        public double GetSquaredDistance(Vec3DD v)
        {
            // Same computation as the ref overload, with v passed by value.
            double dx = Math.Abs(x - v.x);
            double dy = Math.Abs(y - v.y);
            double dz = Math.Abs(z - v.z);
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>获取当前向量与另外一个向量的欧几里得距离，推荐使用GetSquaredDistance解决速度简化问题</summary>
        [MethodImpl(256)]
        public double GetDistance(ref Vec3DD v)
        {
            // Square root of the squared distance: from (1, 2, 3) to (4, 6, 3) it is 5.
            double dx = Math.Abs(x - v.x);
            double dy = Math.Abs(y - v.y);
            double dz = Math.Abs(z - v.z);
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>获取当前向量与另外一个向量的欧几里得距离，推荐使用GetSquaredDistance解决速度简化问题</summary>
        [MethodImpl(256)]
        public double GetDistance(Vec3DD v)
        {
            // Same computation as the ref overload, with v passed by value.
            double dx = Math.Abs(x - v.x);
            double dy = Math.Abs(y - v.y);
            double dz = Math.Abs(z - v.z);
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>单位化向量</summary>
        [MethodImpl(256)]
        public Vec3DD Normalize() {
            // Multiplies by the reciprocal of Length, so only one division serves all three
            // components: (3, 0, 4) has length 5 and becomes (0.6, 0, 0.8). A zero vector, or a
            // NaN length that fails the scale > 0 test, returns the default (0, 0, 0) instead of
            // dividing.
            double scale = Length;
            if (scale > 0) {
                scale = 1d / scale;
                return new Vec3DD(x * scale, y * scale, z * scale);
            }
            else {
                return new Vec3DD();
            }
        }

        /// <summary>自身向量单位化</summary>
        [MethodImpl(256)]
        public double SelfNormalize()
        {
            // Normalizes in place and returns the length measured before scaling, so a caller gets
            // both: (3, 0, 4) becomes (0.6, 0, 0.8) and 5 is returned. A zero vector is left as it
            // is and 0 is returned.
            double scale = Length;
            if (scale > 0) {
                double ooLength = 1d / scale;
                x *= ooLength;
                y *= ooLength;
                z *= ooLength;
            }
            return scale;
        }

        #region Current Vector Calculus and New Vector of Result or Math Library

        /// <summary>立方体贴图坐标映射</summary>
        [MethodImpl(256)]
        public Vec3DD CubeToSphereMapping()
        {
            // Scales each component by a factor built from the other two and returns a new vector,
            // leaving this one unchanged. For components in [-1, 1], the corner (1, 1, 1) gets the
            // factor sqrt(1 - 0.5 - 0.5 + 1/3) = 0.577 on each axis, so its length becomes 1, and
            // the face centre (1, 0, 0) stays (1, 0, 0). Components beyond that range can make the
            // radicand negative, and Math.Sqrt then returns NaN.
            Vec3DD result;
            result.x = x * Math.Sqrt(1.0 - y * y * 0.5 - z * z * 0.5 + y * y * z * z / 3);
            result.y = y * Math.Sqrt(1.0 - z * z * 0.5 - x * x * 0.5 + z * z * x * x / 3);
            result.z = z * Math.Sqrt(1.0 - x * x * 0.5 - y * y * 0.5 + x * x * y * y / 3);
            return result;
        }

        /// <summary>立方体贴图坐标反向映射 Based on Newton's method</summary>
        [MethodImpl(256)]
        Vec3DD SphereToCubeMapping(int nbIter) // nbIter：次数 number of iterations
        {

            // u, v and w hold the current cube estimate and start at 0, so the first pass divides
            // by a factor of 1. With nbIter at 0 or below, no loop runs and (0, 0, 0) is returned.
            double u = 0.0;
            double v = 0.0;
            double w = 0.0;

            // The component of largest magnitude picks the cube face. Ties go to y first, then x,
            // then z, because of the order of these tests.
            double absX = Math.Abs(x);
            double absY = Math.Abs(y);
            double absZ = Math.Abs(z);
            if (absY >= absX && absY >= absZ)
            {
                if (y > 0.0)
                {
                    // Each pass inverts the CubeToSphereMapping formula one component at a time,
                    // dividing this vector's component by the factor from the latest estimates (v
                    // uses the u just computed, w uses both). It then rescales so that the
                    // dominant component lies on its face. For (0, 1, 0) the first pass gives u =
                    // 0, v = 1 and w = 0, and the result is (0, 1, 0).
                    for (int i = 0; i < nbIter; ++i)
                    {
                        u = x / Math.Sqrt(1.0 - v * v * 0.5 - w * w * 0.5 + v * v * w * w / 3);
                        v = y / Math.Sqrt(1.0 - w * w * 0.5 - u * u * 0.5 + w * w * u * u / 3);
                        w = z / Math.Sqrt(1.0 - u * u * 0.5 - v * v * 0.5 + u * u * v * v / 3);
                        // u and w are divided by v before v is pinned to 1; pinning v first would
                        // make these divisions divide by 1.
                        u /= v;
                        w /= v;
                        v = 1.0;
                    }
                }
                else
                {
                    // Same iteration for the negative y face: v is negative here, so dividing by
                    // -v keeps the signs of u and w, and v is then pinned to -1.
                    for (int i = 0; i < nbIter; ++i)
                    {
                        u = x / Math.Sqrt(1.0 - v * v * 0.5 - w * w * 0.5 + v * v * w * w / 3);
                        v = y / Math.Sqrt(1.0 - w * w * 0.5 - u * u * 0.5 + w * w * u * u / 3);
                        w = z / Math.Sqrt(1.0 - u * u * 0.5 - v * v * 0.5 + u * u * v * v / 3);
                        // A zero vector lands in this branch through the tie rule. v stays 0, so 0
                        // / -0.0 makes u and w NaN, and the result is (NaN, -1, NaN).
                        u /= -v;
                        w /= -v;
                        v = -1.0;
                    }
                }
            }
            else if (absX >= absY && absX >= absZ)
            {
                // x-face variant: v and w are divided by u, and u is then pinned to 1 or, in the
                // branch below, -1.
                if (x > 0.0)
                {
                    for (int i = 0; i < nbIter; ++i)
                    {
                        u = x / Math.Sqrt(1.0 - v * v * 0.5 - w * w * 0.5 + v * v * w * w / 3);
                        v = y / Math.Sqrt(1.0 - w * w * 0.5 - u * u * 0.5 + w * w * u * u / 3);
                        w = z / Math.Sqrt(1.0 - u * u * 0.5 - v * v * 0.5 + u * u * v * v / 3);
                        w /= u;
                        v /= u;
                        u = 1.0;
                    }
                }
                else
                {
                    for (int i = 0; i < nbIter; ++i)
                    {
                        u = x / Math.Sqrt(1.0 - v * v * 0.5 - w * w * 0.5 + v * v * w * w / 3);
                        v = y / Math.Sqrt(1.0 - w * w * 0.5 - u * u * 0.5 + w * w * u * u / 3);
                        w = z / Math.Sqrt(1.0 - u * u * 0.5 - v * v * 0.5 + u * u * v * v / 3);
                        w /= -u;
                        v /= -u;
                        u = -1.0;
                    }
                }
            }
            else
            {
                // z-face variant, reached only when |z| is strictly larger than both |x| and |y|:
                // u and v are divided by w, and w is then pinned to ±1.
                if (z > 0.0)
                {
                    for (int i = 0; i < nbIter; ++i)
                    {
                        u = x / Math.Sqrt(1.0 - v * v * 0.5 - w * w * 0.5 + v * v * w * w / 3);
                        v = y / Math.Sqrt(1.0 - w * w * 0.5 - u * u * 0.5 + w * w * u * u / 3);
                        w = z / Math.Sqrt(1.0 - u * u * 0.5 - v * v * 0.5 + u * u * v * v / 3);
                        u /= w;
                        v /= w;
                        w = 1.0;
                    }
                }
                else
                {
                    for (int i = 0; i < nbIter; ++i)
                    {
                        u = x / Math.Sqrt(1.0 - v * v * 0.5 - w * w * 0.5 + v * v * w * w / 3);
                        v = y / Math.Sqrt(1.0 - w * w * 0.5 - u * u * 0.5 + w * w * u * u / 3);
                        w = z / Math.Sqrt(1.0 - u * u * 0.5 - v * v * 0.5 + u * u * v * v / 3);
                        u /= -w;
                        v /= -w;
                        w = -1.0;
                    }
                }
            }
            // The result lies on the chosen face of the cube, and this vector is not modified.
            // With no access modifier the method is private to Vec3DD.
            return new Vec3DD(u, v, w);
        }

        #endregion

        #region GLSL functions based on Vec3DD

        /// <summary>将当前向量夹紧为min，max定义的范围</summary> // voxel-api: vec3 clamp (vec3 x, vec3 minVal, vec3 maxVal) 
        [MethodImpl(256)]
        public void Clamp(Vec3DD min, Vec3DD max) => Clamp(ref min, ref max);

        /// <summary>
        /// Changes this vector; the by-value overload forwards copies of its arguments here. Each
        /// axis is tested against min first and then max, so x = 5 with min 0 and max 3 becomes 3,
        /// and x = -1 becomes 0. A NaN component fails both tests and stays NaN.
        /// </summary>
        public void Clamp(ref Vec3DD min, ref Vec3DD max)
        {
            if (x < min.x)
                x = min.x;
            else if (x > max.x)
                x = max.x;

            if (y < min.y)
                y = min.y;
            else if (y > max.y)
                y = max.y;

            if (z < min.z)
                z = min.z;
            else if (z > max.z)
                z = max.z;
        }

        #endregion

#endregion
#region Object Overrides
        public override int GetHashCode()
        {
            // Equals uses a tolerance, so vectors that compare equal must share one hash code.
            return 0;
        }
#endregion
#region IEnumerable Members
        /// <summary>
        /// Yields x, y and z, the same order as the indexer. As an iterator in a struct, it reads a
        /// copy of the vector taken when GetEnumerator is called, so later changes to the original
        /// are not seen.
        /// </summary>
        public IEnumerator<double> GetEnumerator()
        {
            yield return x;
            yield return y;
            yield return z;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path forwards to the generic enumerator, so both give the same three
            // values, boxed when read as object.
            return GetEnumerator();
        }
#endregion
    }
    #endregion
}
