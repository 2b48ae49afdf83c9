using System;
using System.Collections.Generic;

namespace SelmeTix
{
    /// <summary>
    /// Vector structure contain 4 double (x,y,z,w)
    /// </summary>
    public struct Vec4DD : IEnumerable<double>
    {
        #region "     Properties     "
        /// <summary>
        /// Gets the square of the vector length (magnitude).
        /// </summary>
        public double LengthSquared
        {
            // Cheaper than Length because it skips the square root. To test a vector against a
            // distance threshold, compare this value with the threshold squared.
            get
            {
                // For (1, 2, 2, 4) this gives 1 + 4 + 4 + 16 = 25.
                return x * x + y * y + z * z + w * w;
            }
        }
        /// <summary>
        /// Gets the vector length (magnitude).
        /// </summary>
        public double Length
        {
            // For (1, 2, 2, 4) the length is the square root of 25, which is 5. Once a component
            // passes about 1.34e154 its square overflows to infinity, and Length then reports
            // infinity.
            get { return Math.Sqrt((x * x + y * y + z * z + w * w)); }
        }
        /// <summary>
        /// Access vector axis by index
        /// </summary>
        public double this[int index]
        {
            get
            {
                // Index 0 maps to x, 1 to y, 2 to z and 3 to w. The enumerator yields the
                // components in the same order.
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    // Any index outside 0 to 3, negative ones included, throws
                    // IndexOutOfRangeException rather than ArgumentOutOfRangeException.
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                // Uses the same index mapping and the same exception as the getter.
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
        /// <summary>
        /// Define a vector with all components set to one.
        /// </summary>
        public static readonly Vec4DD One = new Vec4DD(1.0);
        /// <summary>
        /// Defines a unit vector that points into the X-direction (sometimes referred to as "right").
        /// </summary>
        public static readonly Vec4DD UnitX = new Vec4DD(1, 0, 0, 0);
        /// <summary>
        /// Defines a unit vector that points into the Y-direction (sometimes referred to as "up").
        /// </summary>
        public static readonly Vec4DD UnitY = new Vec4DD(0, 1, 0, 0);
        /// <summary>
        /// Defines a unit vector that points into the Z-direction (sometimes referred to as "backwards").
        /// </summary>
        public static readonly Vec4DD UnitZ = new Vec4DD(0, 0, 1, 0);
        /// <summary>
        /// Defines a unit-length Vector4 that points into the X-direction (sometimes referred to as "right").
        /// </summary>
        public static readonly Vec4DD Right = new Vec4DD(1, 0, 0, 0);
        /// <summary>
        /// Defines a unit-length Vector4 that points into the Y-direction (sometimes referred to as "up").
        /// </summary>
        public static readonly Vec4DD Up = new Vec4DD(0, 1, 0, 0);
        /// <summary>
        /// Defines a unit-length Vector4 that points into the Z-direction (sometimes referred to as "backwards").
        /// </summary>
        public static readonly Vec4DD Forward = new Vec4DD(0, 0, 1, 0);
        /// <summary>
        /// X
        /// </summary>
        public double x;
        /// <summary>
        /// Y
        /// </summary>
        public double y;
        /// <summary>
        /// Z
        /// </summary>
        public double z;
        /// <summary>
        /// w
        /// </summary>
        public double w;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize vector with value
        /// </summary>
        /// <param name="v">Value</param>
        /// <returns>A default instance of the Vec4F structure</returns>
        public Vec4DD(double v)
        {
            // All four components get the same value. One is built this way from 1.0.
            x = v;
            y = v;
            z = v;
            w = v;
        }
        /// <summary>
        /// Initializes a new Vec4F instance.
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        /// <param name="w">w</param>
        /// <returns>A default instance of the Vec4F structure</returns>
        public Vec4DD(double x, double y, double z, double w)
        {
            // The parameters shadow the fields, so the "this." prefix is required to reach the
            // fields.
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
        /// <summary>
        /// Initializes a new instance of Vec4F
        /// </summary>
        /// <param name="v">A vector containing the initialization values for x, y, z, and w</param>
        /// <returns>A default instance of the Vec4F structure</returns>
        public Vec4DD(Vec4DD v)
        {
            // Produces an independent copy, so later changes to v do not reach the new vector.
            this.x = v.x;
            this.y = v.y;
            this.z = v.z;
            this.w = v.w;
        }
        /// <summary>
        /// Initializes a new instance of Vec4F
        /// </summary>
        /// <param name="v">A vector containing the initialization values for x, y, and z</param>
        /// <param name="w">Value to initialize w component of the vector</param>
        /// <returns>A default instance of the Vec4F structure</returns>
        public Vec4DD(Vec3DF v, double w)
        {
            // x, y and z are read from v, and w is supplied separately. Every field must be
            // assigned before a struct constructor returns.
            this.x = v.x;
            this.y = v.y;
            this.z = v.z;
            this.w = w;
        }
        #endregion
        #region "     Equals     "

        /// <summary>
        /// Returns a value indicating whether this vector is equal to a specified Object.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A boxed Vec4DD is unboxed and compared with the tolerant Equals below. Any other
            // type, or null, falls through to ValueType.Equals, which returns false for a
            // different type.
            if (obj is Vec4DD)
                return Equals((Vec4DD)obj);
            else
                return base.Equals(obj);
        }
        /// <summary>
        /// Returns a value indicating whether this vector is equal to another vector.
        /// </summary>
        public bool Equals(Vec4DD v)
        {
            // Each component may differ by up to 0.0001 and still count as equal, so (1, 0, 0, 0)
            // equals (1.00005, 0, 0, 0). The tolerance is absolute, not scaled to magnitude.
            // Equality is also not transitive: 0 matches 0.00008 and 0.00008 matches 0.00016, but
            // 0 does not match 0.00016. A NaN component never compares equal.
            return Math.Abs(this.x - v.x) <= 0.0001 && Math.Abs(this.y - v.y) <= 0.0001
                && Math.Abs(this.z - v.z) <= 0.0001 && Math.Abs(this.w - v.w) <= 0.0001;
        }
        #endregion
        #region "     Addition     "

        /// <summary>
        /// Adds two vectors.
        /// </summary>
        /// <param name="v1">Left vector</param>
        /// <param name="v2">Right vector</param>
        /// <returns></returns>
        public static Vec4DD operator +(Vec4DD v1, Vec4DD v2)
        {
            // The operators build a new vector and leave both operands untouched.
            return new Vec4DD(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z, v1.w + v2.w);
        }
        /// <summary>
        /// Subtract two vectors.
        /// </summary>
        /// <param name="v1">Left vector</param>
        /// <param name="v2">Right vector</param>
        /// <returns></returns>
        public static Vec4DD operator -(Vec4DD v1, Vec4DD v2)
        {
            return new Vec4DD(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z, v1.w - v2.w);
        }
        /// <summary>
        /// Multiplies component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left vector</param>
        /// <param name="v2">Right vector</param>
        /// <returns></returns>
        public static Vec4DD operator *(Vec4DD v1, Vec4DD v2)
        {
            return new Vec4DD(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z, v1.w * v2.w);
        }
        /// <summary>
        /// Divides component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left vector</param>
        /// <param name="v2">Right vector</param>
        /// <returns></returns>
        public static Vec4DD operator /(Vec4DD v1, Vec4DD v2)
        {
            // Division by a zero component does not throw. That component becomes positive or
            // negative infinity, or NaN for 0/0.
            return new Vec4DD(v1.x / v2.x, v1.y / v2.y, v1.z / v2.z, v1.w / v2.w);
        }
        
        /// <summary>
        /// Add to a vector the double value specified
        /// </summary>
        /// <param name="v1">vector</param>
        /// <param name="c">Scalar</param>
        /// <returns></returns>
        public static Vec4DD operator +(Vec4DD v, double c)
        {
            // The scalar is applied to every component, w included, so (1, 2, 3, 4) + 1 gives (2,
            // 3, 4, 5).
            return new Vec4DD(v.x + c, v.y + c, v.z + c, v.w + c);
        }
        /// <summary>
        /// Subtract to a vector the double value specified
        /// </summary>
        /// <param name="v1">vector</param>
        /// <param name="c">Scalar</param>
        /// <returns></returns>
        public static Vec4DD operator -(Vec4DD v, double c)
        {
            return new Vec4DD(v.x - c, v.y - c, v.z - c, v.w - c);
        }
        /// <summary>
        /// Multiply to a vector the double value specified
        /// </summary>
        /// <param name="v1">vector</param>
        /// <param name="c">Scalar</param>
        /// <returns></returns>
        public static Vec4DD operator *(Vec4DD v, double c)
        {
            return new Vec4DD(v.x * c, v.y * c, v.z * c, v.w * c);
        }
        /// <summary>
        /// Divide to a vector the double value specified
        /// </summary>
        /// <param name="v1">vector</param>
        /// <param name="c">Scalar</param>
        /// <returns></returns>
        public static Vec4DD operator /(Vec4DD v, double c)
        {
            // A c of zero gives infinities or NaN instead of an exception.
            return new Vec4DD(v.x / c, v.y / c, v.z / c, v.w / c);
        }
        /// <summary>
        /// Negates the specified vector.
        /// </summary>
        /// <param name="v">Vector to negate</param>
        /// <returns></returns>
        public static Vec4DD operator -(Vec4DD v)
        {
            // Returns a new vector. Negate below changes the instance instead.
            return new Vec4DD(-v.x, -v.y, -v.z, -v.w);
        }
        /// <summary>
        /// Negates this instance.
        /// </summary>
        public void Negate()
        {
            // Mutates in place. Called on a readonly field such as One, it acts on a temporary
            // copy and the field keeps its value.
            x = -x; y = -y; z = -z; w = -w;
        }
        /// <summary>
        /// Multiply to a vector the double value specified
        /// </summary>
        /// <param name="c">Scalar</param>
        /// <param name="v1">vector</param>
        /// <returns></returns>
        public static Vec4DD operator *(double c, Vec4DD v)
        {
            // Mirrors v * c so the scalar can stand on either side.
            return new Vec4DD(v.x * c, v.y * c, v.z * c, v.w * c);
        }
        /// <summary>
        /// Divide to a vector the double value specified
        /// </summary>
        /// <param name="c">Scalar</param>
        /// <param name="v1">vector</param>
        /// <returns></returns>
        public static Vec4DD operator /(double c, Vec4DD v)
        {
            // Divides the scalar by each component, not each component by the scalar: 1 / (2, 4,
            // 0.5, 1) gives (0.5, 0.25, 2, 1). A zero component yields infinity.
            return new Vec4DD(c / v.x, c / v.y, c / v.z, c / v.w);
        }
        /// <summary>
        /// Adds two vectors.
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <param name="result">Result of operation.</param>
        public static void Add(ref Vec4DD v1, ref Vec4DD v2, out Vec4DD result)
        {
            // The ref overloads pass the 32-byte struct by reference rather than copying it. Each
            // result component reads only the matching components of v1 and v2, so result may be
            // the same variable as v1 or v2. All four fields are assigned, which satisfies the out
            // parameter.
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
            result.z = v1.z + v2.z;
            result.w = v1.w + v2.w;
        }
        /// <summary>
        /// Adds two vectors.
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <returns>Result of operation.</returns>
        public static Vec4DD Add(Vec4DD v1, Vec4DD v2)
        {
            // Assigning all four fields makes the local definitely assigned without calling a
            // constructor.
            Vec4DD result;
            result.x = v1.x + v2.x;
            result.y = v1.y + v2.y;
            result.z = v1.z + v2.z;
            result.w = v1.w + v2.w;
            return result;
        }
        /// <summary>
        /// Adds two vectors component by component
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <param name="result">Result of operation.</param>
        public static void Add(ref Vec4DD v1, double c, out Vec4DD result)
        {
            // The same aliasing rule holds as in the vector overload: result may be v1 itself.
            result.x = v1.x + c;
            result.y = v1.y + c;
            result.z = v1.z + c;
            result.w = v1.w + c;
        }
        /// <summary>
        /// Adds two vectors component by component
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <returns>Result of operation.</returns>
        public static Vec4DD Add(Vec4DD v1, double c)
        {
            Vec4DD result;
            result.x = v1.x + c;
            result.y = v1.y + c;
            result.z = v1.z + c;
            result.w = v1.w + c;
            return result;
        }
        #endregion

        #region "     Subtract     "
        /// <summary>
        /// Subtract one Vec4F instance from another.
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="v2">Second instance.</param>
        /// <param name="result">Result of operation.</param>
        public static void Subtract(ref Vec4DD v1, ref Vec4DD v2, out Vec4DD result)
        {
            // Computes v1 minus v2. result may alias either input, because each component is read
            // before it is written.
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
            result.z = v1.z - v2.z;
            result.w = v1.w - v2.w;
        }
        /// <summary>
        /// Subtract one Vec4F instance from another.
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="v2">Second instance.</param>
        /// <returns>Result of operation.</returns>
        public static Vec4DD Subtract(Vec4DD v1, Vec4DD v2)
        {
            Vec4DD result;
            result.x = v1.x - v2.x;
            result.y = v1.y - v2.y;
            result.z = v1.z - v2.z;
            result.w = v1.w - v2.w;
            return result;
        }
        /// <summary>
        /// Subtract one Vec4F instance from another component by component
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="c">Second instance.</param>
        /// <param name="result">Result of operation.</param>
        public static void Subtract(ref Vec4DD v1, double c, out Vec4DD result)
        {
            // c is subtracted from all four components, w included.
            result.x = v1.x - c;
            result.y = v1.y - c;
            result.z = v1.z - c;
            result.w = v1.w - c;
        }
        /// <summary>
        /// Subtract two vectors component by component
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="c">Second instance.</param>
        /// <returns>Result of operation.</returns>
        public static Vec4DD Subtract(Vec4DD v1, double c)
        {
            Vec4DD result;
            result.x = v1.x - c;
            result.y = v1.y - c;
            result.z = v1.z - c;
            result.w = v1.w - c;
            return result;
        }
        #endregion

        #region "     Multiply     "
        /// <summary>
        /// Multiplies component-wise the two vectors
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="v2">Second instance.</param>
        /// <param name="result">Result of operation.</param>
        public static void Multiply(ref Vec4DD v1, ref Vec4DD v2, out Vec4DD result)
        {
            // This is a component-wise product, not a dot product: (1, 2, 3, 4) times (2, 2, 2, 2)
            // gives (2, 4, 6, 8).
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
            result.z = v1.z * v2.z;
            result.w = v1.w * v2.w;
        }
        /// <summary>
        /// Multiplies component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left operand.</param>
        /// <param name="v2">Right operand.</param>
        /// <param name="result">Result of operation.</param>
        public static Vec4DD Multiply(Vec4DD v1, Vec4DD v2)
        {
            Vec4DD result;
            result.x = v1.x * v2.x;
            result.y = v1.y * v2.y;
            result.z = v1.z * v2.z;
            result.w = v1.w * v2.w;
            return result;
        }
        /// <summary>
        /// Multiplies component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left operand.</param>
        /// <param name="v2">Right operand.</param>
        /// <param name="result">Result of operation.</param>
        public static void Multiply(ref Vec4DD v1, double c, out Vec4DD result)
        {
            result.x = v1.x * c;
            result.y = v1.y * c;
            result.z = v1.z * c;
            result.w = v1.w * c;
        }
        /// <summary>
        /// Multiplies component-wise the vector to tge double value specified
        /// </summary>
        /// <param name="v1">Left operand.</param>
        /// <param name="v2">Right operand.</param>
        /// <param name="result">Result of operation.</param>
        public static Vec4DD Multiply(Vec4DD v1, double c)
        {
            Vec4DD result;
            result.x = v1.x * c;
            result.y = v1.y * c;
            result.z = v1.z * c;
            result.w = v1.w * c;
            return result;
        }
        #endregion

        #region "     Divide     "
        /// <summary>
        /// Divides component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <param name="result">Result of operation.</param>
        public static void Divide(ref Vec4DD v1, ref Vec4DD v2, out Vec4DD result)
        {
            // A zero component in v2 gives infinity or NaN in the matching result component, and
            // no exception is raised. result may alias v1 or v2.
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
            result.z = v1.z / v2.z;
            result.w = v1.w / v2.w;
        }
        /// <summary>
        /// Divides component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <result>Result of operation.</result>
        public static Vec4DD Divide(Vec4DD v1, Vec4DD v2)
        {
            Vec4DD result;
            result.x = v1.x / v2.x;
            result.y = v1.y / v2.y;
            result.z = v1.z / v2.z;
            result.w = v1.w / v2.w;
            return result;
        }
        /// <summary>
        /// Divides component-wise the two vectors
        /// </summary>
        /// <param name="v1">Left vector.</param>
        /// <param name="v2">Right vector.</param>
        /// <param name="result">Result of operation.</param>
        public static void Divide(ref Vec4DD v1, double c, out Vec4DD result)
        {
            // With c equal to zero, every component becomes infinity or NaN.
            result.x = v1.x / c;
            result.y = v1.y / c;
            result.z = v1.z / c;
            result.w = v1.w / c;
        }
        /// <summary>
        /// Divides component-wise the vector to tge double value specified
        /// </summary>
        /// <param name="v1">Left operand.</param>
        /// <param name="v2">Right operand.</param>
        /// <param name="result">Result of operation.</param>
        public static Vec4DD Divide(Vec4DD v1, double c)
        {
            Vec4DD result;
            result.x = v1.x / c;
            result.y = v1.y / c;
            result.z = v1.z / c;
            result.w = v1.w / c;
            return result;
        }
        #endregion

        #region Abs, Pow, Dot, Cross
        /// <summary>
        /// Get absolute vector
        /// </summary>
        /// <returns>Absolute vector</returns>
        public Vec4DD Abs()
        {
            // Returns a new vector. SelfAbs changes this instance instead.
            return new Vec4DD(Math.Abs(x), Math.Abs(y), Math.Abs(z), Math.Abs(w));
        }
        /// <summary>
        /// Get pow vector by specified exp
        /// </summary>
        /// <param name="exp">Exp</param>
        /// <returns>Pow vector</returns>
        public Vec4DD Pow(double exp)
        {
            // Math.Pow gives NaN for a negative component with a non-integral exponent, for
            // example -8 raised to 1/3. It gives 1 for any component when exp is 0.
            return new Vec4DD(Math.Pow(x, exp), Math.Pow(y, exp), Math.Pow(z, exp), Math.Pow(w, exp));
        }
        /// <summary>
        /// Get Sinus vector
        /// </summary>
        /// <returns>Sin vector</returns>
        public Vec4DD Sin()
        {
            // Components are taken as angles in radians.
            return new Vec4DD(Math.Sin(x), Math.Sin(y), Math.Sin(z), Math.Sin(w));
        }
        /// <summary>
        /// Self-Convert vector elements to an absolute vector
        /// </summary>
        public void SelfAbs()
        {
            // Mutates in place. On a readonly field it works on a copy.
            x = Math.Abs(x); y = Math.Abs(y); z = Math.Abs(z); w = Math.Abs(w);
        }

        /// <summary>
        /// Dot product between two vectors.
        /// </summary>
        /// <param name="v">Vector.</param>
        public static double operator ^(Vec4DD v1, Vec4DD v2)
        {
            // C# gives ^ lower precedence than ==, so a ^ b == 0 parses as a ^ (b == 0) and does
            // not compile; write (a ^ b) == 0. Example: (1, 2, 2, 4) ^ (1, 1, 1, 1) is 9.
            return (v1.x * v2.x + v1.y * v2.y + v1.z * v2.z + v1.w * v2.w);
        }
        /// <summary>
        /// Dot product between two vectors.
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="v2">Second instance.</param>
        /// <param name="result">Result of operation.</param>
        public static double Dot(ref Vec4DD v1, ref Vec4DD v2)
        {
            // Computes the same sum as the ^ operator. The ref form avoids copying two 32-byte
            // structs.
            return (v1.x * v2.x + v1.y * v2.y + v1.z * v2.z + v1.w * v2.w);
        }
        /// <summary>
        /// Dot product between two vectors.
        /// </summary>
        /// <param name="v1">First instance.</param>
        /// <param name="v2">Second instance.</param>
        /// <param name="result">Result of operation.</param>
        public static double Dot(Vec4DD v1, Vec4DD v2)
        {
            return (v1.x * v2.x + v1.y * v2.y + v1.z * v2.z + v1.w * v2.w);
        }
        /// <summary>
        /// Cross product between two vectors
        /// </summary>
        /// <param name="v1">First vector</param>
        /// <param name="v2">Second vector</param>
        public static Vec4DD operator |(Vec4DD v1, Vec4DD v2)
        {
            // Each component sums three 2-by-2 determinants built from pairs of components of v1
            // and v2. Swapping the operands therefore negates every component, and a vector
            // combined with itself gives zero. For UnitX | UnitY the result is (1, 0, 0, -1). The
            // | operator binds more loosely than == and ^, so parenthesize it inside larger
            // expressions.
            return new Vec4DD((v1.x * v2.y - v2.x * v1.y) + (v1.x * v2.z - v2.x * v1.z) + (v1.y * v2.z - v2.y * v1.z),
                              (v2.y * v1.z - v1.y * v2.z) + (v1.y * v2.w - v2.y * v1.w) + (v1.z * v2.w - v2.z * v1.w),
                              (v1.x * v2.z - v2.x * v1.z) + (v2.x * v1.w - v1.x * v2.w) + (v1.z * v2.w - v2.z * v1.w),
                              (v2.x * v1.y - v1.x * v2.y) + (v2.x * v1.w - v1.x * v2.w) + (v2.y * v1.w - v1.y * v2.w));

        }
        /// <summary>
        /// Calculate the cross product between two vectors
        /// </summary>
        /// <param name="v1">First vector</param>
        /// <param name="v2">Second vector</param>
        /// <param name="result">Result vector</param>
        public static void Cross(ref Vec4DD v1, ref Vec4DD v2, out Vec4DD result)
        {
            // The whole vector is built before it is stored, so result may be the same variable as
            // v1 or v2.
            result = new Vec4DD((v1.x * v2.y - v2.x * v1.y) + (v1.x * v2.z - v2.x * v1.z) + (v1.y * v2.z - v2.y * v1.z),
                              (v2.y * v1.z - v1.y * v2.z) + (v1.y * v2.w - v2.y * v1.w) + (v1.z * v2.w - v2.z * v1.w),
                              (v1.x * v2.z - v2.x * v1.z) + (v2.x * v1.w - v1.x * v2.w) + (v1.z * v2.w - v2.z * v1.w),
                              (v2.x * v1.y - v1.x * v2.y) + (v2.x * v1.w - v1.x * v2.w) + (v2.y * v1.w - v1.y * v2.w));

        }
        /// <summary>
        /// Calculate the cross product between two vectors
        /// </summary>
        /// <param name="v1">First vector</param>
        /// <param name="v2">Second vector</param>
        /// <returns>Result vector</returns>
        public static Vec4DD Cross(Vec4DD v1, Vec4DD v2)
        {
            // Uses the same formula as the | operator.
            return new Vec4DD((v1.x * v2.y - v2.x * v1.y) + (v1.x * v2.z - v2.x * v1.z) + (v1.y * v2.z - v2.y * v1.z),
                              (v2.y * v1.z - v1.y * v2.z) + (v1.y * v2.w - v2.y * v1.w) + (v1.z * v2.w - v2.z * v1.w),
                              (v1.x * v2.z - v2.x * v1.z) + (v2.x * v1.w - v1.x * v2.w) + (v1.z * v2.w - v2.z * v1.w),
                              (v2.x * v1.y - v1.x * v2.y) + (v2.x * v1.w - v1.x * v2.w) + (v2.y * v1.w - v1.y * v2.w));

        }

        /// <summary>
        /// Compare two vectors
        /// </summary>
        /// <param name="v1">First vector</param>
        /// <param name="v2">Second vector</param>
        /// <returns>True if the vectors are equal; false otherwise</returns>
        public static bool operator ==(Vec4DD v1, Vec4DD v2)
        {
            // Applies the same 0.0001 per-component tolerance as Equals. Evaluation stops at the
            // first component outside it.
            return Math.Abs(v1.x - v2.x) <= 0.0001 && Math.Abs(v1.y - v2.y) <= 0.0001 && Math.Abs(v1.z - v2.z) <= 0.0001 && Math.Abs(v1.w - v2.w) <= 0.0001;
        }
        /// <summary>
        /// Compare two vectors
        /// </summary>
        /// <param name="v1">First vector</param>
        /// <param name="v2">Second vector</param>
        /// <returns>True if the vectors aren't equal; false otherwise</returns>
        public static bool operator !=(Vec4DD v1, Vec4DD v2)
        {
            // Every comparison with NaN is false, so a NaN component makes both == and != return
            // false.
            return Math.Abs(v1.x - v2.x) > 0.0001 || Math.Abs(v1.y - v2.y) > 0.0001 || Math.Abs(v1.z - v2.z) > 0.0001 || Math.Abs(v1.w - v2.w) > 0.0001;
        }
        /// <summary>
        /// Get the square distance
        /// </summary>
        /// <param name="v">Vector</param>
        /// <returns>Square distance</returns>
        public double GetSquaredDistance(ref Vec4DD v)
        {
            // Returns the squared distance, with no square root: between (0, 0, 0, 0) and (1, 2,
            // 2, 4) it is 25.
            double dx = Math.Abs(this.x - v.x);
            double dy = Math.Abs(this.y - v.y);
            double dz = Math.Abs(this.z - v.z);
            double dw = Math.Abs(this.w - v.w);
            return dx * dx + dy * dy + dz * dz + dw * dw;
        }
        /// <summary>
        /// Get the square distance
        /// </summary>
        /// <param name="v">Vector</param>
        /// <returns>Square distance</returns>
        public double GetSquaredDistance(Vec4DD v)
        {
            double dx = Math.Abs(this.x - v.x);
            double dy = Math.Abs(this.y - v.y);
            double dz = Math.Abs(this.z - v.z);
            double dw = Math.Abs(this.w - v.w);
            return dx * dx + dy * dy + dz * dz + dw * dw;
        }
        /// <summary>
        /// Get the distance
        /// </summary>
        /// <param name="v">Vector</param>
        /// <returns>Distance</returns>
        public double GetDistance(ref Vec4DD v)
        {
            // Between (0, 0, 0, 0) and (1, 2, 2, 4) this gives 5. Differences beyond about
            // 1.34e154 overflow to infinity.
            double dx = Math.Abs(this.x - v.x);
            double dy = Math.Abs(this.y - v.y);
            double dz = Math.Abs(this.z - v.z);
            double dw = Math.Abs(this.w - v.w);
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz + dw * dw);
        }
        /// <summary>
        /// Get the distance
        /// </summary>
        /// <param name="v">Vector</param>
        /// <returns>Distance</returns>
        public double GetDistance(Vec4DD v)
        {
            double dx = Math.Abs(this.x - v.x);
            double dy = Math.Abs(this.y - v.y);
            double dz = Math.Abs(this.z - v.z);
            double dw = Math.Abs(this.w - v.w);
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz + dw * dw);
        }
        /// <summary>
        /// Normalize the vector with unit length
        /// </summary>
        /// <returns>Vector normalized</returns>
        public Vec4DD Normalize()
        {
            // A zero vector, or one whose length is NaN, fails the test and yields the zero vector
            // instead of dividing by zero.
            double length = Length;
            if (length > 0)
            {
                // One division, then four multiplications by the reciprocal: (1, 2, 2, 4) becomes
                // (0.2, 0.4, 0.4, 0.8).
                length = 1 / length;
                return new Vec4DD(x * length, y * length, z * length, w * length);
            }
            else
                return default(Vec4DD);
        }
        /// <summary>
        /// Normalize this vector with unit length
        /// </summary>
        /// <returns>Previous vector length</returns>
        public double SelfNormalize()
        {
            // Returns the length measured before scaling, so the caller gets both the new
            // direction and the old magnitude. A zero vector is left unchanged and 0 is returned.
            double length = Length;
            if (length > 0)
            {
                // The float literal widens exactly to 1.0, so the reciprocal keeps full double
                // precision.
                double l = 1.0f / length;
                this.x *= l;
                this.y *= l;
                this.z *= l;
                this.w *= l;
            }
            return length;
        }
        /// <summary>
        /// Create random vector by length specified
        /// </summary>
        /// <param name="length">New length of the random vector</param>
        /// <returns>Random vector initialized</returns>
        public Vec4DD Random(double length)
        {
            // The fields of the vector this is called on are never read. Each component starts in
            // [0, 1) from Random.NextDouble.
            Vec4DD v;
            lock (MathHelper.Random)
            {
                v = new Vec4DD(MathHelper.Random.NextDouble(), MathHelper.Random.NextDouble(), MathHelper.Random.NextDouble(), MathHelper.Random.NextDouble());
            }
            // Maps each component from [0, 1) to [-1, 1) before normalizing, so every sign
            // combination can occur.
            v = v * 2.0f - 1.0f;
            // If all four components come out zero, the vector stays zero and so does the result.
            v.SelfNormalize();
            // A negative length points the result the opposite way. A length of 0 gives the zero
            // vector.
            v *= length;
            return v;
        }
        /// <summary>
        /// Clamp the vector between Min and Max vectors
        /// </summary>
        /// <param name="min">Minimum vector</param>
        /// <param name="max">Maximum vector</param>
        public void Clamp(Vec4DD min, Vec4DD max)
        {
            // Forwards to the ref overload. min and max are already copies here, so the caller's
            // vectors are not passed through.
            Clamp(ref min, ref max);
        }
        /// <summary>
        /// Clamp the vector between Min and Max vectors
        /// </summary>
        /// <param name="min">Address of the Minimum vector</param>
        /// <param name="max">Address of the Maximum vector</param>
        public void Clamp(ref Vec4DD min, ref Vec4DD max)
        {
            // The lower bound is tested first, and max only when the value is not below min.
            // Nothing checks min against max: with min.x at 5 and max.x at 1, a value of 3 becomes
            // 5 and a value of 7 becomes 1. A NaN component fails both tests and stays NaN. This
            // instance is changed in place.
            if (this.x < min.x)
                this.x = min.x;
            else if (this.x > max.x)
                this.x = max.x;
            if (this.y < min.y)
                this.y = min.y;
            else if (this.y > max.y)
                this.y = max.y;
            if (this.z < min.z)
                this.z = min.z;
            else if (this.z > max.z)
                this.z = max.z;
            if (this.w < min.w)
                this.w = min.w;
            else if (this.w > max.w)
                this.w = max.w;
        }

        /// <summary>
        /// Returns the hashcode for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Equals uses a tolerance, so vectors that compare equal must share one hash code.
            return 0;
        }
        /// <summary>
        /// Yields x, y, z, w in indexer order. The iterator holds a copy of this struct taken when
        /// GetEnumerator is called, so later writes to the vector do not appear in an enumeration
        /// already created.
        /// </summary>
        public IEnumerator<double> GetEnumerator()
        {
            yield return x;
            yield return y;
            yield return z;
            yield return w;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards to the generic one, boxing each component as it
            // is read.
            return this.GetEnumerator();
        }
        #endregion
    };
}
