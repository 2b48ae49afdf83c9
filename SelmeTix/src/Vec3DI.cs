/*
 * Defines a three-component integer vector value type that mirrors the float version. It has
 * public x, y and z fields, direction constants, operators, and both value-returning and ref/out
 * static methods for component-wise arithmetic and for the dot and cross products. Equality is
 * exact per component, and == and != are strict complements. In an unchecked context, large
 * components wrap on overflow. Division truncates toward zero and throws when a divisor is zero.
 * Length and GetDistance return float, while LengthSquared and GetSquaredDistance stay int.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelmeTix
{
	public struct Vec3DI : IEnumerable<int>
	{
		public int x, y, z;
		/// <summary>
		/// Computed in int, so in an unchecked context it wraps once the sum passes int.MaxValue;
		/// for example, all three components at 26755 give 3 * 715830025, which is above the limit.
		/// </summary>
		public int LengthSquared {
			get { return x * x + y * y + z * z; }
		}

		/// <summary>
		/// The squares are summed in int before conversion for the square root, so this has the
		/// same overflow limit as LengthSquared; (1, 2, 2) gives 3.
		/// </summary>
		public float Length {
			get { return (float)Math.Sqrt (x * x + y * y + z * z); }
		}

		/// <summary>
		/// Index 0, 1 and 2 select x, y and z; any other value throws IndexOutOfRangeException.
		/// </summary>
		public int this [int index] {
			get {
				if (index == 0)
				   return x;
				else if (index == 1)
				   return y;
				else if (index == 2)
				   return z;
				throw new IndexOutOfRangeException();
			}
			set {
				if (index == 0)
				  x = value;
				else if (index == 1)
				  y = value;
				else if (index == 2)
				  z = value;
				else
				   throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// Static readonly: a mutating method called directly on one of these acts on a temporary
		/// copy, so the constants keep their values.
		/// </summary>
		public static readonly Vec3DI One = new Vec3DI (1);
		public static readonly Vec3DI UnitX = new Vec3DI (1, 0, 0);
		public static readonly Vec3DI UnitY = new Vec3DI (0, 1, 0);
		public static readonly Vec3DI UnitZ = new Vec3DI (0, 0, 1);
		public static readonly Vec3DI Forward = new Vec3DI (0, 0, 1);
		public static readonly Vec3DI Right = new Vec3DI (1, 0, 0);
		public static readonly Vec3DI Up = new Vec3DI (0, 1, 0);

		public Vec3DI (int v)
		{
			x = v;
			y = v;
			z = v;
		}

		public Vec3DI (int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vec3DI (Vec3DI v)
		{
			this.x = v.x;
			this.y = v.y;
			this.z = v.z;
		}

		public Vec3DI (Vec2DI v, int z)
		{
			this.x = v.x;
			this.y = v.y;
			this.z = z;
		}

		public override bool Equals (object obj)
		{
			if (obj is Vec3DI)
				return Equals ((Vec3DI)obj);

			// Non-Vec3DI arguments, null included, go to ValueType.Equals, which returns false for
			// them.
			return base.Equals (obj);
		}

		public bool Equals (Vec3DI v)
		{
			return this.x==v.x && this.y==v.y && this.z==v.z;
		}

		public static Vec3DI operator + (Vec3DI v1, Vec3DI v2)
		{
			return new Vec3DI(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
		}

		public static Vec3DI operator - (Vec3DI v1, Vec3DI v2)
		{
			return new Vec3DI(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
		}

		public static Vec3DI operator * (Vec3DI v1, Vec3DI v2)
		{
			return new Vec3DI(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
		}

		/// <summary>
		/// Integer division truncates toward zero, so (7, -7, 1) / (2, 2, 1) is (3, -3, 1). A zero
		/// component in v2 throws DivideByZeroException.
		/// </summary>
		public static Vec3DI operator / (Vec3DI v1, Vec3DI v2)
		{
			return new Vec3DI(v1.x / v2.x, v1.y / v2.y, v1.z / v2.z);
		}

		public static Vec3DI operator + (Vec3DI v, int c)
		{
			return new Vec3DI(v.x + c, v.y + c, v.z + c);
		}

		public static Vec3DI operator - (Vec3DI v, int c)
		{
			return new Vec3DI(v.x - c, v.y - c, v.z - c);
		}

		public static Vec3DI operator * (Vec3DI v, int c)
		{
			return new Vec3DI(v.x * c, v.y * c, v.z * c);
		}

		/// <summary>
		/// A zero c throws DivideByZeroException; otherwise each quotient truncates toward zero, so
		/// (5, -5, 4) / 2 is (2, -2, 2).
		/// </summary>
		public static Vec3DI operator / (Vec3DI v, int c)
		{
			return new Vec3DI(v.x / c, v.y / c, v.z / c);
		}

		public static Vec3DI operator - (Vec3DI v)
		{
			return new Vec3DI(-v.x, -v.y, -v.z);
		}

		public void Negate()	// The negative vector
		{
			x = -x;
			y = -y;
			z = -z;
		}

		public static Vec3DI operator * (int c, Vec3DI v)
		{
			return new Vec3DI(v.x * c, v.y * c, v.z * c);
		}

		public static Vec3DI operator / (int c, Vec3DI v)
		{
			// Divides c by each component, so 12 / (2, 5, -4) is (6, 2, -3), and any zero
			// component throws.
			return new Vec3DI(c / v.x, c / v.y, c / v.z);
		}

		// adds two vectors together 
		public static void Add(ref Vec3DI v1, ref Vec3DI v2, out Vec3DI result)
		{
			// Each component reads only its own slot of v1 and v2, so result may be the same
			// variable as either input.
			result.x = v1.x + v2.x;
			result.y = v1.y + v2.y;
			result.z = v1.z + v2.z;
		}

		// adds two vectors together 
		public static Vec3DI Add(Vec3DI v1, Vec3DI v2)
		{
			Vec3DI v;
			v.x = v1.x + v2.x;
			v.y = v1.y + v2.y;
			v.z = v1.z + v2.z;
			return v;
		}

		public static void Add(ref Vec3DI v1, int c, out Vec3DI result)
		{
			result.x = v1.x + c;
			result.y = v1.y + c;
			result.z = v1.z + c;
		}

		// adds a vector and a integer
		public static Vec3DI Add(Vec3DI v1, int c)
		{
			Vec3DI v;
			v.x = v1.x + c;
			v.y = v1.y + c;
			v.z = v1.z + c;
			return v;
		}

		// subtracts two vectors 
		public static void Subtract(ref Vec3DI v1, ref Vec3DI v2, out Vec3DI result)
		{
			result.x = v1.x - v2.x;
			result.y = v1.y - v2.y;
			result.z = v1.z - v2.z;
		}

		// subtracts two vectors 
		public static Vec3DI Subtract(Vec3DI v1, Vec3DI v2)
		{
			Vec3DI v;
			v.x = v1.x - v2.x;
			v.y = v1.y - v2.y;
			v.z = v1.z - v2.z;
			return v;
		}

		public static void Subtract(ref Vec3DI v1, int c, out Vec3DI result)
		{
			result.x = v1.x - c;
			result.y = v1.y - c;
			result.z = v1.z - c;
		}

		// subtracts a integer from a vector
		public static Vec3DI Subtract(Vec3DI v1, int c)
		{
			Vec3DI v;
			v.x = v1.x - c;
			v.y = v1.y - c;
			v.z = v1.z - c;
			return v;
		}

		// multiplies two vectors
		public static void Multiply(ref Vec3DI v1, ref Vec3DI v2, out Vec3DI result)
		{
			result.x = v1.x * v2.x;
			result.y = v1.y * v2.y;
			result.z = v1.z * v2.z;
		}

		// multiplies two vectors
		public static Vec3DI Multiply(Vec3DI v1, Vec3DI v2)
		{
			Vec3DI v;
			v.x = v1.x * v2.x;
			v.y = v1.y * v2.y;
			v.z = v1.z * v2.z;
			return v;
		}

		public static void Multiply(ref Vec3DI v1, int c, out Vec3DI result)
		{
			result.x = v1.x * c;
			result.y = v1.y * c;
			result.z = v1.z * c;
		}

		// multiplies a vector with a integer
		public static Vec3DI Multiply(Vec3DI v1, int c)
		{
			Vec3DI v;
			v.x = v1.x * c;
			v.y = v1.y * c;
			v.z = v1.z * c;
			return v;
		}

		// divides two vectors
		public static void Divide(ref Vec3DI v1, ref Vec3DI v2, out Vec3DI result)
		{
			result.x = v1.x / v2.x;
			result.y = v1.y / v2.y;
			result.z = v1.z / v2.z;
		}

		// divides two vectors
		public static Vec3DI Divide(Vec3DI v1, Vec3DI v2)
		{
			Vec3DI v;
			v.x = v1.x / v2.x;
			v.y = v1.y / v2.y;
			v.z = v1.z / v2.z;
			return v;
		}

		public static void Divide(ref Vec3DI v1, int c, out Vec3DI result)
		{
			result.x = v1.x / c;
			result.y = v1.y / c;
			result.z = v1.z / c;
		}

		// divides a vector with a integer
		public static Vec3DI Divide(Vec3DI v1, int c)
		{
			Vec3DI v;
			v.x = v1.x / c;
			v.y = v1.y / c;
			v.z = v1.z / c;
			return v;
		}

		// computes the absolute value of the vector
		public Vec3DI Abs()
		{
			return new Vec3DI(Math.Abs(x), Math.Abs(y), Math.Abs(z));
		}

		// self-absolutes the vector
		public void SelfAbs()
		{
			x = Math.Abs(x);
			y = Math.Abs(y);
			z = Math.Abs(z);
		}

		// computes the dot product of two vectors
		public static int operator ^ (Vec3DI v1, Vec3DI v2)
		{
			// The sum is already an int, so the cast has no effect; (1, 2, 3) ^ (4, 5, 6) is 32.
			// As with the float type, ^ binds looser than + and ==, so parenthesize it in larger
			// expressions.
			return (int)(v1.x*v2.x + v1.y*v2.y + v1.z*v2.z);
		}

		// computes the dot product of two vectors
		public static int Dot(ref Vec3DI v1, ref Vec3DI v2)
		{
			return (int)(v1.x*v2.x + v1.y*v2.y + v1.z*v2.z);
		}

		// computes the dot product of two vectors
		public static int Dot(Vec3DI v1, Vec3DI v2)
		{
			return (int)(v1.x*v2.x + v1.y*v2.y + v1.z*v2.z);
		}

		// computes the cross product of two vectors
		public static Vec3DI operator | (Vec3DI v1, Vec3DI v2)
		{
			// (1, 0, 0) | (0, 1, 0) gives (0, 0, 1), and swapping the operands negates the result.
			return new Vec3DI(v1.y*v2.z-v1.z*v2.y, v1.z*v2.x-v1.x*v2.z, v1.x*v2.y-v1.y*v2.x);
		}

		// computes the cross product of two vectors
		public static void Cross(ref Vec3DI v1, ref Vec3DI v2, out Vec3DI result)
		{
			// All three components go into a new vector before result is assigned, so result may
			// be the same variable as v1 or v2.
			result = new Vec3DI(v1.y*v2.z-v1.z*v2.y, v1.z*v2.x-v1.x*v2.z, v1.x*v2.y-v1.y*v2.x);
		}

		// computes the cross product of two vectors
		public static Vec3DI Cross(Vec3DI v1, Vec3DI v2)
		{
			return new Vec3DI(v1.y*v2.z-v1.z*v2.y, v1.z*v2.x-v1.x*v2.z, v1.x*v2.y-v1.y*v2.x);
		}

		// returns true if the two vectors are equal
		public static bool operator == (Vec3DI v1, Vec3DI v2)
		{
			return v1.x==v2.x && v1.y==v2.y && v1.z==v2.z;
		}

		// returns true if the two vectors are different
		public static bool operator != (Vec3DI v1, Vec3DI v2)
		{
			return v1.x!=v2.x || v1.y!=v2.y || v1.z!=v2.z;
		}

		public int GetSquaredDistance(ref Vec3DI v)
		{
			// Math.Abs throws OverflowException if a difference is exactly int.MinValue; otherwise
			// taking absolute values does not change the squares. From (0, 0, 0) to (2, 3, 6) the
			// squared distance is 4 + 9 + 36 = 49.
			int x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return x1*x1+y1*y1+z1*z1;
		}

		public int GetSquaredDistance(Vec3DI v)
		{
			int x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return x1*x1+y1*y1+z1*z1;
		}

		public float GetDistance(ref Vec3DI v)
		{
			int x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			// The squared sum is formed in int and only then converted for Math.Sqrt, so it shares
			// the overflow range of GetSquaredDistance; the example above returns 7.
			return (float)Math.Sqrt(x1*x1+y1*y1+z1*z1);
		}

		public float GetDistance(Vec3DI v)
		{
			int x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return (float)Math.Sqrt(x1*x1+y1*y1+z1*z1);
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode();
		}

		public IEnumerator<int> GetEnumerator ()
		{
			// The iterator reads a copy of the vector taken when GetEnumerator runs, so field
			// changes made after that call are not yielded.
			yield return x;
			yield return y;
			yield return z;
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
