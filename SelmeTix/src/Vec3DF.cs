/*
 * Defines a three-component single-precision vector value type with public x, y and z fields and
 * static unit and direction constants. Arithmetic comes in three parallel forms: operators, static
 * methods that return a value, and static methods that take ref inputs and write an out result.
 * All of these work component by component except the dot and cross products. Equality compares
 * each component within an absolute tolerance of 0.0001, and the hash code is held constant to
 * agree with that. Negate, SelfAbs, SelfNormalize and Clamp change the vector in place, while Abs
 * and Normalize return new ones. A cube-to-sphere mapping and its iterative inverse move points
 * between the cube spanning -1 to 1 on each axis and the unit sphere.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelmeTix
{
	public struct Vec3DF : IEnumerable<float>
	{
		public float x, y, z;

		/// <summary>
		/// Skips the square root, so it is cheaper than Length when only magnitudes are compared;
		/// for (3, 0, 4) it gives 25.
		/// </summary>
		public float LengthSquared {
			get { return x * x + y * y + z * z; }
		}

		public float Length {
			get { return (float)Math.Sqrt (x * x + y * y + z * z); }
		}

		/// <summary>
		/// Maps index 0, 1 and 2 to x, y and z. Any other index, including a negative one, throws
		/// IndexOutOfRangeException in both the getter and the setter.
		/// </summary>
		public float this [int index] {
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
		/// These fields are static readonly, so a mutating method such as Negate called directly on
		/// one of them acts on a temporary copy and leaves the shared constant unchanged. Forward,
		/// Right and Up repeat UnitZ, UnitX and UnitY.
		/// </summary>
		public static readonly Vec3DF One = new Vec3DF (1.0f);
		public static readonly Vec3DF UnitX = new Vec3DF (1.0f, 0.0f, 0.0f);
		public static readonly Vec3DF UnitY = new Vec3DF (0.0f, 1.0f, 0.0f);
		public static readonly Vec3DF UnitZ = new Vec3DF (0.0f, 0.0f, 1.0f);
		public static readonly Vec3DF Forward = new Vec3DF (0.0f, 0.0f, 1.0f);
		public static readonly Vec3DF Right = new Vec3DF (1.0f, 0.0f, 0.0f);
		public static readonly Vec3DF Up = new Vec3DF (0.0f, 1.0f, 0.0f);

		public Vec3DF (float v)
		{
			x = v;
			y = v;
			z = v;
		}

		public Vec3DF (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vec3DF (Vec3DF v)
		{
			this.x = v.x;
			this.y = v.y;
			this.z = v.z;
		}

		public Vec3DF (Vec2DF v, float z)
		{
			this.x = v.x;
			this.y = v.y;
			this.z = z;
		}

		/// <summary>
		/// Passes its copy on to the ref overload, which narrows each double component to the
		/// nearest float.
		/// </summary>
		public Vec3DF (Vec3DD v) : this (ref v) {}

		public Vec3DF (ref Vec3DD v)
		{
			this.x = (float)v.x;
			this.y = (float)v.y;
			this.z = (float)v.z;
		}

		public override bool Equals (object obj)
		{
			// Any other argument, null included, goes to ValueType.Equals, which returns false
			// because the types differ.
			if (obj is Vec3DF)
				return Equals ((Vec3DF)obj);

			return base.Equals (obj);
		}

		public bool Equals (Vec3DF v)
		{
			// Each component may differ by up to 0.0001, so (0, 0, 0) equals (0.0001, 0, 0) but
			// not (0.0002, 0, 0). Because the tolerance is absolute, it amounts to an exact
			// comparison for large values, where the spacing between floats is wider than 0.0001.
			return Math.Abs(this.x-v.x)<=0.0001f && Math.Abs(this.y-v.y)<=0.0001f && Math.Abs(this.z-v.z)<=0.0001f;
		}

		public static Vec3DF operator + (Vec3DF v1, Vec3DF v2)
		{
			return new Vec3DF(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
		}

		public static Vec3DF operator - (Vec3DF v1, Vec3DF v2)
		{
			return new Vec3DF(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
		}

		/// <summary>
		/// This is a component-wise product, not a dot or cross product: (1, 2, 3) * (4, 5, 6) is
		/// (4, 10, 18).
		/// </summary>
		public static Vec3DF operator * (Vec3DF v1, Vec3DF v2)
		{
			return new Vec3DF(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
		}

		/// <summary>
		/// Float division by a zero component puts infinity or NaN in that slot instead of
		/// throwing.
		/// </summary>
		public static Vec3DF operator / (Vec3DF v1, Vec3DF v2)
		{
			return new Vec3DF(v1.x / v2.x, v1.y / v2.y, v1.z / v2.z);
		}

		/// <summary>
		/// Adds the same scalar to all three components, so (1, 2, 3) + 1 is (2, 3, 4).
		/// </summary>
		public static Vec3DF operator + (Vec3DF v, float c)
		{
			return new Vec3DF(v.x + c, v.y + c, v.z + c);
		}

		public static Vec3DF operator - (Vec3DF v, float c)
		{
			return new Vec3DF(v.x - c, v.y - c, v.z - c);
		}

		public static Vec3DF operator * (Vec3DF v, float c)
		{
			return new Vec3DF(v.x * c, v.y * c, v.z * c);
		}

		public static Vec3DF operator / (Vec3DF v, float c)
		{
			return new Vec3DF(v.x / c, v.y / c, v.z / c);
		}

		public static Vec3DF operator - (Vec3DF v)
		{
			return new Vec3DF(-v.x, -v.y, -v.z);
		}

		/// <summary>
		/// Unary minus returns a new vector, but this method changes the fields of the variable it
		/// is called on.
		/// </summary>
		public void Negate()	// The negative vector
		{
			x = -x;
			y = -y;
			z = -z;
		}

		public static Vec3DF operator * (float c, Vec3DF v)
		{
			return new Vec3DF(v.x * c, v.y * c, v.z * c);
		}

		/// <summary>
		/// Divides the scalar by each component: 1 / (2, 4, 0.5) is (0.5, 0.25, 2).
		/// </summary>
		public static Vec3DF operator / (float c, Vec3DF v)
		{
			return new Vec3DF(c / v.x, c / v.y, c / v.z);
		}

		// adds two vectors together 
		public static void Add(ref Vec3DF v1, ref Vec3DF v2, out Vec3DF result)
		{
			// All three components of result are written, as out requires. Each one reads only the
			// matching components of v1 and v2, so result may be the same variable as either
			// input.
			result.x = v1.x + v2.x;
			result.y = v1.y + v2.y;
			result.z = v1.z + v2.z;
		}

		// adds two vectors together 
		public static Vec3DF Add(Vec3DF v1, Vec3DF v2)
		{
			// v is declared without new, and it counts as fully assigned once all three fields are
			// set, so it can be returned.
			Vec3DF v;
			v.x = v1.x + v2.x;
			v.y = v1.y + v2.y;
			v.z = v1.z + v2.z;
			return v;
		}

		public static void Add(ref Vec3DF v1, float c, out Vec3DF result)
		{
			result.x = v1.x + c;
			result.y = v1.y + c;
			result.z = v1.z + c;
		}

		// adds a vector and a float
		public static Vec3DF Add(Vec3DF v1, float c)
		{
			Vec3DF v;
			v.x = v1.x + c;
			v.y = v1.y + c;
			v.z = v1.z + c;
			return v;
		}

		// subtracts two vectors 
		public static void Subtract(ref Vec3DF v1, ref Vec3DF v2, out Vec3DF result)
		{
			result.x = v1.x - v2.x;
			result.y = v1.y - v2.y;
			result.z = v1.z - v2.z;
		}

		// subtracts two vectors 
		public static Vec3DF Subtract(Vec3DF v1, Vec3DF v2)
		{
			Vec3DF v;
			v.x = v1.x - v2.x;
			v.y = v1.y - v2.y;
			v.z = v1.z - v2.z;
			return v;
		}

		public static void Subtract(ref Vec3DF v1, float c, out Vec3DF result)
		{
			result.x = v1.x - c;
			result.y = v1.y - c;
			result.z = v1.z - c;
		}

		// subtracts a float from a vector
		public static Vec3DF Subtract(Vec3DF v1, float c)
		{
			Vec3DF v;
			v.x = v1.x - c;
			v.y = v1.y - c;
			v.z = v1.z - c;
			return v;
		}

		// multiplies two vectors
		public static void Multiply(ref Vec3DF v1, ref Vec3DF v2, out Vec3DF result)
		{
			result.x = v1.x * v2.x;
			result.y = v1.y * v2.y;
			result.z = v1.z * v2.z;
		}

		// multiplies two vectors
		public static Vec3DF Multiply(Vec3DF v1, Vec3DF v2)
		{
			Vec3DF v;
			v.x = v1.x * v2.x;
			v.y = v1.y * v2.y;
			v.z = v1.z * v2.z;
			return v;
		}

		public static void Multiply(ref Vec3DF v1, float c, out Vec3DF result)
		{
			result.x = v1.x * c;
			result.y = v1.y * c;
			result.z = v1.z * c;
		}

		// multiplies a vector with a float
		public static Vec3DF Multiply(Vec3DF v1, float c)
		{
			Vec3DF v;
			v.x = v1.x * c;
			v.y = v1.y * c;
			v.z = v1.z * c;
			return v;
		}

		// divides two vectors
		public static void Divide(ref Vec3DF v1, ref Vec3DF v2, out Vec3DF result)
		{
			result.x = v1.x / v2.x;
			result.y = v1.y / v2.y;
			result.z = v1.z / v2.z;
		}

		// divides two vectors
		public static Vec3DF Divide(Vec3DF v1, Vec3DF v2)
		{
			Vec3DF v;
			v.x = v1.x / v2.x;
			v.y = v1.y / v2.y;
			v.z = v1.z / v2.z;
			return v;
		}

		public static void Divide(ref Vec3DF v1, float c, out Vec3DF result)
		{
			result.x = v1.x / c;
			result.y = v1.y / c;
			result.z = v1.z / c;
		}

		// divides a vector with a float
		public static Vec3DF Divide(Vec3DF v1, float c)
		{
			Vec3DF v;
			v.x = v1.x / c;
			v.y = v1.y / c;
			v.z = v1.z / c;
			return v;
		}

		// computes the absolute value of the vector
		public Vec3DF Abs()
		{
			return new Vec3DF(Math.Abs(x), Math.Abs(y), Math.Abs(z));
		}

		// self-absolutes the vector
		public void SelfAbs()
		{
			x = Math.Abs(x);
			y = Math.Abs(y);
			z = Math.Abs(z);
		}

		// computes the dot product of two vectors
		public static float operator ^ (Vec3DF v1, Vec3DF v2)
		{
			// C# gives ^ lower precedence than + and ==, so v1 ^ v2 + v3 means v1 ^ (v2 + v3), and
			// a comparison needs parentheses around the dot product. Example: (1, 2, 3) ^ (4, 5,
			// 6) is 4 + 10 + 18 = 32.
			return (float)(v1.x*v2.x + v1.y*v2.y + v1.z*v2.z);
		}

		// computes the dot product of two vectors
		public static float Dot(ref Vec3DF v1, ref Vec3DF v2)
		{
			return (float)(v1.x*v2.x + v1.y*v2.y + v1.z*v2.z);
		}

		// computes the dot product of two vectors
		public static float Dot(Vec3DF v1, Vec3DF v2)
		{
			return (float)(v1.x*v2.x + v1.y*v2.y + v1.z*v2.z);
		}

		// computes the cross product of two vectors
		public static Vec3DF operator | (Vec3DF v1, Vec3DF v2)
		{
			// Follows the right-hand rule: UnitX | UnitY is (0*0-0*1, 0*0-1*0, 1*1-0*0) = UnitZ,
			// and swapping the operands negates the result. The | operator binds looser than + and
			// -, so parenthesize it in larger expressions.
			return new Vec3DF(v1.y*v2.z-v1.z*v2.y, v1.z*v2.x-v1.x*v2.z, v1.x*v2.y-v1.y*v2.x);
		}

		// computes the cross product of two vectors
		public static void Cross(ref Vec3DF v1, ref Vec3DF v2, out Vec3DF result)
		{
			// The new vector is built from v1 and v2 before result is assigned. So passing the
			// same variable as v1 and result still gives the correct product, even though each
			// component reads the other two.
			result = new Vec3DF(v1.y*v2.z-v1.z*v2.y, v1.z*v2.x-v1.x*v2.z, v1.x*v2.y-v1.y*v2.x);
		}

		// computes the cross product of two vectors
		public static Vec3DF Cross(Vec3DF v1, Vec3DF v2)
		{
			return new Vec3DF(v1.y*v2.z-v1.z*v2.y, v1.z*v2.x-v1.x*v2.z, v1.x*v2.y-v1.y*v2.x);
		}

		// returns true if the two vectors are equal
		public static bool operator == (Vec3DF v1, Vec3DF v2)
		{
			// Uses the same 0.0001 per-component tolerance as Equals, and != is its negation. For
			// vectors without NaN components, exactly one of the two holds; a NaN component makes
			// both return false.
			return Math.Abs(v1.x-v2.x)<=0.0001f && Math.Abs(v1.y-v2.y)<=0.0001f && Math.Abs(v1.z-v2.z)<=0.0001f;
		}

		// returns true if the two vectors are different
		public static bool operator != (Vec3DF v1, Vec3DF v2)
		{
			return Math.Abs(v1.x-v2.x)>0.0001f || Math.Abs(v1.y-v2.y)>0.0001f || Math.Abs(v1.z-v2.z)>0.0001f;
		}

		public float GetSquaredDistance(ref Vec3DF v)
		{
			// Taking the absolute value before squaring does not change the result. From (0, 0, 0)
			// to (1, 2, 2) the squared distance is 9, and GetDistance returns 3.
			float x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return x1*x1+y1*y1+z1*z1;
		}

		public float GetSquaredDistance(Vec3DF v)
		{
			float x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return x1*x1+y1*y1+z1*z1;
		}

		public float GetDistance(ref Vec3DF v)
		{
			float x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return (float)Math.Sqrt(x1*x1+y1*y1+z1*z1);
		}

		public float GetDistance(Vec3DF v)
		{
			float x1 = Math.Abs(x-v.x), y1 = Math.Abs(y-v.y), z1 = Math.Abs(z-v.z);
			return (float)Math.Sqrt(x1*x1+y1*y1+z1*z1);
		}

		// Normalize(normalizes the vector) and returns a new normalized  vector
		public Vec3DF Normalize()
		{
			float length = Length;

			// A zero or NaN length cannot be scaled to unit length, so the zero vector is returned
			// instead. One reciprocal and three multiplies replace three divisions.
			if (length > 0) {
				length = 1 / length;
				return new Vec3DF(x * length, y * length, z * length);
			}

			return new Vec3DF();
		}

		// self-normalizes the vector and returns its length before the self-normalization
		public float SelfNormalize()
		{
			// (3, 0, 4) becomes (0.6, 0, 0.8) and 5 is returned. A zero vector is left as it is
			// and 0 is returned, so callers can test the result for degenerate input.
			float length = Length;

			if (length > 0) {
				float invLength = 1 / length;
				x *= invLength;
				y *= invLength;
				z *= invLength;
			}

			return length;
		}

		// performs a cube to sphere mapping fonction on the vector
		public Vec3DF CubeToSphereMapping()
		{
			Vec3DF vec;
			// Each component is scaled by a factor built from the other two, which pulls the cube
			// onto the unit sphere. The corner (1, 1, 1) gets the factor sqrt(1 - 0.5 - 0.5 +
			// 1/3), about 0.577, in every slot, which gives length 1. A face centre such as (1, 0,
			// 0) is unchanged.
			vec.x = x*(float)Math.Sqrt(1-y*y/2-z*z/2+y*y*z*z/3);
			vec.y = y*(float)Math.Sqrt(1-z*z/2-x*x/2+z*z*x*x/3);
			vec.z = z*(float)Math.Sqrt(1-x*x/2-y*y/2+x*x*y*y/3);
			return vec;
		}

		// performs a reciprocal cube to sphere mapping with a given number of iterations
		private Vec3DF SphereToCubeMapping(int nbIter)
		{
			// The estimate starts at zero, so the first pass sets X to exactly x. Y and Z then
			// already use the updated X.
			float X = 0.0f;
			float Y = 0.0f;
			float Z = 0.0f ;

			float absx, absy, absz;
			absx = Math.Abs(x);
			absy = Math.Abs(y);
			absz = Math.Abs(z);

			// The axis with the largest absolute component chooses the cube face; ties go to y
			// first, then x, then z. The sign of that component chooses the positive or the
			// negative face.
			if (absy >= absx && absy >= absz) {
				if (y > 0) {
					// Each pass divides the input by the sphere-mapping factors of the current
					// estimate, updating X, Y and Z in turn so each uses the values just computed.
					// It then rescales so the chosen axis sits at exactly 1. For (0, 1, 0) every
					// pass gives (0, 1, 0). With nbIter 0 no pass runs and the zero vector is
					// returned.
					for (int t = 0; t < nbIter; t++) {
						X = x / (float)(Math.Sqrt(1 - Y*Y/2 - Z*Z/2 + Y*Y*Z*Z/3));
						Y = y / (float)(Math.Sqrt(1 - Z*Z/2 - X*X/2 + Z*Z*X*X/3));
						Z = z / (float)(Math.Sqrt(1 - X*X/2 - Y*Y/2 + X*X*Y*Y/3));

						X = X / Y;
						Z = Z / Y;
						Y = 1.0f;
					}
				} else {
					// The zero vector also lands here, because its ties select y and y is not
					// above 0. Y is then 0 after the pass, and 0 / -0 makes X and Z NaN.
					for (int t = 0; t < nbIter; t++) {
						X = x / (float)(Math.Sqrt(1 - Y*Y/2 - Z*Z/2 + Y*Y*Z*Z/3));
						Y = y / (float)(Math.Sqrt(1 - Z*Z/2 - X*X/2 + Z*Z*X*X/3));
						Z = z / (float)(Math.Sqrt(1 - X*X/2 - Y*Y/2 + X*X*Y*Y/3));

						// For negative y, -Y is positive, so the rescale moves the point onto the
						// -1 face without flipping the signs of X and Z.
						X = X / -Y;
						Z = Z / -Y;
						Y = -1.0f;
					}
				}
			} else if (absx >= absy && absx >= absz) {
				if (x > 0) {
					for (int t = 0; t < nbIter; t++) {
						X = x / (float)(Math.Sqrt(1 - Y*Y/2 - Z*Z/2 + Y*Y*Z*Z/3));
						Y = y / (float)(Math.Sqrt(1 - Z*Z/2 - X*X/2 + Z*Z*X*X/3));
						Z = z / (float)(Math.Sqrt(1 - X*X/2 - Y*Y/2 + X*X*Y*Y/3));

						Z = Z / X;
						Y = Y / X;
						X = 1.0f;
					}
				} else {
					for (int t = 0; t < nbIter; t++) {
						X = x / (float)(Math.Sqrt(1 - Y*Y/2 - Z*Z/2 + Y*Y*Z*Z/3));
						Y = y / (float)(Math.Sqrt(1 - Z*Z/2 - X*X/2 + Z*Z*X*X/3));
						Z = z / (float)(Math.Sqrt(1 - X*X/2 - Y*Y/2 + X*X*Y*Y/3));

						Z = Z / -X;
						Y = Y / -X;
						X = -1.0f;
					}
				}
			} else {
				if (z > 0) {
					for (int t = 0; t < nbIter; t++) {
						X = x / (float)(Math.Sqrt(1 - Y*Y/2 - Z*Z/2 + Y*Y*Z*Z/3));
						Y = y / (float)(Math.Sqrt(1 - Z*Z/2 - X*X/2 + Z*Z*X*X/3));
						Z = z / (float)(Math.Sqrt(1 - X*X/2 - Y*Y/2 + X*X*Y*Y/3));

						X = X / Z;
						Y = Y / Z;
						Z = 1.0f;
					}
				} else {
					for (int t = 0; t < nbIter; t++) {
						X = x / (float)(Math.Sqrt(1 - Y*Y/2 - Z*Z/2 + Y*Y*Z*Z/3));
						Y = y / (float)(Math.Sqrt(1 - Z*Z/2 - X*X/2 + Z*Z*X*X/3));
						Z = z / (float)(Math.Sqrt(1 - X*X/2 - Y*Y/2 + X*X*Y*Y/3));

						X = X / -Z;
						Y = Y / -Z;
						Z = -1.0f;
					}
				}
			}

			return new Vec3DF(X, Y, Z);
		}

		/// <summary>
		/// Forwards its parameter copies to the ref overload. this still refers to the caller's
		/// variable, so the clamp takes effect on it.
		/// </summary>
		public void Clamp(Vec3DF min, Vec3DF max)
		{
			Clamp (ref min, ref max);
		}

		public void Clamp(ref Vec3DF min, ref Vec3DF max)
		{
			// min is checked before max on each axis. If min.x is above max.x, any value below
			// min.x becomes min.x and every other value becomes max.x. A NaN component fails both
			// tests and stays NaN.
			if (this.x < min.x) {
				this.x = min.x;
			} else if (this.x > max.x) {
				this.x = max.x;
			}
			if (this.y < min.y) {
				this.y = min.y;
			} else if (this.y > max.y) {
				this.y = max.y;
			}
			if (this.z < min.z) {
				this.z = min.z;
			} else if (this.z > max.z) {
				this.z = max.z;
			}
		}

		public override int GetHashCode ()
		{
			// Equals uses a tolerance, so vectors that compare equal must share one hash code.
			return 0;
		}

		public IEnumerator<float> GetEnumerator ()
		{
			// An iterator in a struct works on a copy of the vector taken when GetEnumerator is
			// called, so later changes to the fields are not seen. It yields the components in
			// index order.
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
