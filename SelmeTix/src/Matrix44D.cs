using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace SelmeTix
{
	/// <summary>
	/// Represents a 4x4 mathematical matrix
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    public struct Matrix44D : IEnumerable<double>
    {
        #region Fields

        /// <summary>
        /// The identity matrix
        /// </summary>
        public static readonly Matrix44D Identity = new Matrix44D(1.0d, 0.0d, 0.0d, 0.0d, 0.0d, 1.0d, 0.0d, 0.0d, 0.0d, 0.0d, 1.0d, 0.0d, 0.0d, 0.0d, 0.0d, 1.0d);

        /// <summary>
        /// m11, also known as Xx
        /// </summary>
        public double m11;

        /// <summary>
        /// m12, also known as Xy
        /// </summary>
        public double m12;

        /// <summary>
        /// m13, also known as Xz
        /// </summary>
        public double m13;

        /// <summary>
        /// m14, also known as Xw
        /// </summary>
        public double m14;

        /// <summary>
        /// m21, also known as Yx
        /// </summary>
        public double m21;

        /// <summary>
        /// m22, also known as Yy
        /// </summary>
        public double m22;

        /// <summary>
        /// m23, also known as Yz
        /// </summary>
        public double m23;

        /// <summary>
        /// m24, also known as Yw
        /// </summary>
        public double m24;

        /// <summary>
        /// m31, also known as Zx
        /// </summary>
        public double m31;

        /// <summary>
        /// m32, also known as Zy
        /// </summary>
        public double m32;

        /// <summary>
        /// m33, also known as Zz
        /// </summary>
        public double m33;

        /// <summary>
        /// m34, also known as Zw
        /// </summary>
        public double m34;

        /// <summary>
        /// m41, also known as Tx
        /// </summary>
        public double m41;

        /// <summary>
        /// m42, also known as Ty
        /// </summary>
        public double m42;

        /// <summary>
        /// m43, also known as Tz
        /// </summary>
        public double m43;

        /// <summary>
        /// m44, also known as Tw
        /// </summary>
        public double m44;

        #endregion

        /// <summary>
        /// Gets or sets the <see cref="Vec3d"/> at the Translate indices.
        /// </summary>
        /// <value></value>
        public Vec3DD Position { get { return new Vec3DD(m41, m42, m43); } set { m41 = value.x; m42 = value.y; m43 = value.z; } }

		/// <summary>
		/// Gets or sets the <see cref="Vec3d"/> at the Scale indices.
		/// </summary>
		/// <value></value>
		public Vec3DD Scale { get { return new Vec3DD(m11, m22, m33); } set { m11 = value.x; m22 = value.y; m33 = value.z; } }

		/// <summary>
		/// Gets or sets the <see cref="Vec3d"/> of the <see cref="AxisX"/>.
		/// </summary>
		/// <value></value>
		public Vec3DD AxisX { get { return new Vec3DD(m11, m12, m13); } set { m11 = value.x; m12 = value.y; m13 = value.z; } }

		/// <summary>
		/// Gets or sets the <see cref="Vec3d"/> of the <see cref="AxisY"/>.
		/// </summary>
		/// <value></value>
		public Vec3DD AxisY { get { return new Vec3DD(m21, m22, m23); } set { m21 = value.x; m22 = value.y; m23 = value.z; } }

		/// <summary>
		/// Gets or sets the <see cref="Vec3d"/> of the <see cref="AxisZ"/>.
		/// </summary>
		/// <value></value>
		public Vec3DD AxisZ { get { return new Vec3DD(m31, m32, m33); } set { m31 = value.x; m32 = value.y; m33 = value.z; } }

		/// <summary>
		/// Gets or sets the value at the [<paramref name="row"/>,<paramref name="col"/>] index.
		/// </summary>
		public unsafe double this[int row, int col]
		{
			get
			{
				// Fields are sequential and row-major (StructLayout.Sequential), so the element at
				// [row, col] sits at offset row*4 + col from m11. Reordering or inserting fields
				// breaks this indexer and the enumerator order. Only the combined index is
				// range-checked, so [0, 5] reaches the same element as [1, 1].
				int idx = row * 4 + col;
				if (idx < 0 || idx > 15)
				{
					throw new IndexOutOfRangeException();
				}
				fixed (double* ptr = &m11)
				{
					return ptr[idx];
				}
			}
			set
			{
				// The setter uses the same flat index and check as the getter. The matrix stays
				// pinned only for the single write.
				int idx = row * 4 + col;
				if (idx < 0 || idx > 15)
				{
					throw new IndexOutOfRangeException();
				}
				fixed (double* ptr = &m11)
				{
					ptr[idx] = value;
				}
			}
		}

        public Vec4DD this[int index]
        {
            get
            {
                // This returns rows. Index 3 is the translation row together with m44.
                switch (index)
                {
                    case 0: return new Vec4DD(m11, m12, m13, m14);
                    case 1: return new Vec4DD(m21, m22, m23, m24);
                    case 2: return new Vec4DD(m31, m32, m33, m34);
                    case 3: return new Vec4DD(m41, m42, m43, m44);
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        // The setter replaces the whole row, including its fourth component.
                        m11 = value.x; m12 = value.y; m13 = value.z; m14 = value.w;
                        break;
                    case 1:
                        m21 = value.x; m22 = value.y; m23 = value.z; m24 = value.w;
                        break;
                    case 2:
                        m31 = value.x; m32 = value.y; m33 = value.z; m34 = value.w;
                        break;
                    case 3:
                        m41 = value.x; m42 = value.y; m43 = value.z; m44 = value.w;
                        break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        #region Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="m11">Top row of the matrix</param>
        /// <param name="m12">Top row of the matrix</param>
        /// <param name="m13">Top row of the matrix</param>
        /// <param name="m14">Top row of the matrix</param>
        /// <param name="m21">Second row of the matrix</param>
        /// <param name="m22">Second row of the matrix</param>
        /// <param name="m23">Second row of the matrix</param>
        /// <param name="m24">Second row of the matrix</param>
        /// <param name="m31">Third row of the matrix</param>
        /// <param name="m32">Third row of the matrix</param>
        /// <param name="m33">Third row of the matrix</param>
        /// <param name="m34">Third row of the matrix</param>
        /// <param name="m41">Fourth row of the matrix</param>
        /// <param name="m42">Fourth row of the matrix</param>
        /// <param name="m43">Fourth row of the matrix</param>
        /// <param name="m44">Fourth row of the matrix</param>
        public Matrix44D(double m11, double m12, double m13, double m14,
                         double m21, double m22, double m23, double m24,
                         double m31, double m32, double m33, double m34,
                         double m41, double m42, double m43, double m44)
        {
            this.m11 = m11;
            this.m12 = m12;
            this.m13 = m13;
            this.m14 = m14;

            this.m21 = m21;
            this.m22 = m22;
            this.m23 = m23;
            this.m24 = m24;

            this.m31 = m31;
            this.m32 = m32;
            this.m33 = m33;
            this.m34 = m34;

            this.m41 = m41;
            this.m42 = m42;
            this.m43 = m43;
            this.m44 = m44;
        }

		/// <summary>
		/// Constructs a matrix with every component set to the given value.
		/// </summary>
        public Matrix44D(double v)
        {
			// Every element, the diagonal included, is v, so Matrix44D(0) is the zero matrix, not
			// Identity.
			m11 = v;
			m12 = v;
			m13 = v;
			m14 = v;

			m21 = v;
			m22 = v;
			m23 = v;
			m24 = v;

			m31 = v;
			m32 = v;
			m33 = v;
			m34 = v;

			m41 = v;
			m42 = v;
			m43 = v;
			m44 = v;
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public Matrix44D(ref QuaternionD quaternion)
        {
            // C# requires every field of this to be assigned before the constructor returns.
            // CreateFromQuaternion assigns all sixteen through its out parameter.
            CreateFromQuaternion(ref quaternion, out this);
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public Matrix44D(QuaternionD quaternion)
        {
            // The copy of quaternion is passed by ref only to reuse the ref overload; the caller's
            // value is not touched.
            CreateFromQuaternion(ref quaternion, out this);
        }

		/// <summary>
		/// Constructs a matrix from a single precision matrix
		/// </summary>
		/// <param name="mat">Matrix to construct from</param>
		public Matrix44D(ref Matrix44F mat)
		{
			// Widening float to double is exact, so the values match the float matrix.
			m11 = mat.m11;
			m12 = mat.m12;
			m13 = mat.m13;
			m14 = mat.m14;

			m21 = mat.m21;
			m22 = mat.m22;
			m23 = mat.m23;
			m24 = mat.m24;

			m31 = mat.m31;
			m32 = mat.m32;
			m33 = mat.m33;
			m34 = mat.m34;

			m41 = mat.m41;
			m42 = mat.m42;
			m43 = mat.m43;
			m44 = mat.m44;
		}

		public Matrix44D(Matrix44F mat)
		{
			// This is the same exact widening as the ref overload.
			m11 = mat.m11;
			m12 = mat.m12;
			m13 = mat.m13;
			m14 = mat.m14;

			m21 = mat.m21;
			m22 = mat.m22;
			m23 = mat.m23;
			m24 = mat.m24;

			m31 = mat.m31;
			m32 = mat.m32;
			m33 = mat.m33;
			m34 = mat.m34;

			m41 = mat.m41;
			m42 = mat.m42;
			m43 = mat.m43;
			m44 = mat.m44;
		}

		/// <summary>
		/// Constructs a new instance from a <see cref="Vec3d"/> of axis directions
		/// </summary>
		/// <param name="row1"></param>
		/// <param name="row2"></param>
		/// <param name="row3"></param>
		public Matrix44D(Vec3DD row1, Vec3DD row2, Vec3DD row3)
		{
			// The rows become the three axes with no translation and m44 = 1. They are not checked
			// for length or orthogonality.
			m11 = row1.x;
			m12 = row1.y;
			m13 = row1.z;
			m14 = 0.0d;

			m21 = row2.x;
			m22 = row2.y;
			m23 = row2.z;
			m24 = 0.0d;

			m31 = row3.x;
			m32 = row3.y;
			m33 = row3.z;
			m34 = 0.0d;

			m41 = 0.0d;
			m42 = 0.0d;
			m43 = 0.0d;
			m44 = 1.0d;
		}

		/// <summary>
		/// Constructs a new instance from a <see cref="Vec3d"/> of axis directions
		/// </summary>
		/// <param name="row1"></param>
		/// <param name="row2"></param>
		/// <param name="row3"></param>
		public Matrix44D(ref Vec3DF row1, ref Vec3DF row2, ref Vec3DF row3)
        {
            // The float rows are widened exactly into the same layout: three axes, no translation,
            // m44 = 1.
            m11 = row1.x;
            m12 = row1.y;
            m13 = row1.z;
            m14 = 0.0d;

            m21 = row2.x;
            m22 = row2.y;
            m23 = row2.z;
            m24 = 0.0d;

            m31 = row3.x;
            m32 = row3.y;
            m33 = row3.z;
            m34 = 0.0d;

            m41 = 0.0d;
            m42 = 0.0d;
            m43 = 0.0d;
            m44 = 1.0d;
        }

        public Matrix44D(Vec4DD row1, Vec4DD row2, Vec4DD row3, Vec4DD row4)
        {
            // The rows are taken as given; the fourth row holds the translation.
            m11 = row1.x;
            m12 = row1.y;
            m13 = row1.z;
            m14 = row1.w;

            m21 = row2.x;
            m22 = row2.y;
            m23 = row2.z;
            m24 = row2.w;

            m31 = row3.x;
            m32 = row3.y;
            m33 = row3.z;
            m34 = row3.w;

            m41 = row4.x;
            m42 = row4.y;
            m43 = row4.z;
            m44 = row4.w;
        }

        public Matrix44D(ref Vec4DD row1, ref Vec4DD row2, ref Vec4DD row3, ref Vec4DD row4)
        {
            // The rows are taken as given, as in the by-value overload.
            m11 = row1.x;
            m12 = row1.y;
            m13 = row1.z;
            m14 = row1.w;

            m21 = row2.x;
            m22 = row2.y;
            m23 = row2.z;
            m24 = row2.w;

            m31 = row3.x;
            m32 = row3.y;
            m33 = row3.z;
            m34 = row3.w;

            m41 = row4.x;
            m42 = row4.y;
            m43 = row4.z;
            m44 = row4.w;
        }

        #endregion

        #region Arithmetic Operators

		/// <summary>
		/// Matrix addition
		/// </summary>
		public static Matrix44D operator +(Matrix44D mat1, Matrix44D mat2)
		{
			Matrix44D res;
			res.m11 = mat1.m11 + mat2.m11;
			res.m12 = mat1.m12 + mat2.m12;
			res.m13 = mat1.m13 + mat2.m13;
			res.m14 = mat1.m14 + mat2.m14;
			res.m21 = mat1.m21 + mat2.m21;
			res.m22 = mat1.m22 + mat2.m22;
			res.m23 = mat1.m23 + mat2.m23;
			res.m24 = mat1.m24 + mat2.m24;
			res.m31 = mat1.m31 + mat2.m31;
			res.m32 = mat1.m32 + mat2.m32;
			res.m33 = mat1.m33 + mat2.m33;
			res.m34 = mat1.m34 + mat2.m34;
			res.m41 = mat1.m41 + mat2.m41;
			res.m42 = mat1.m42 + mat2.m42;
			res.m43 = mat1.m43 + mat2.m43;
			res.m44 = mat1.m44 + mat2.m44;
			return res;
		}

        /// <summary>
        /// Matrix addition
        /// </summary>
        public static Matrix44D operator +(Matrix44D mat1, double v)
        {
            Matrix44D res;
            // v is added to all sixteen elements, including the zero entries and m44. Identity + 1
            // is therefore no longer an affine transform.
            res.m11 = mat1.m11 + v;
            res.m12 = mat1.m12 + v;
            res.m13 = mat1.m13 + v;
            res.m14 = mat1.m14 + v;
            res.m21 = mat1.m21 + v;
            res.m22 = mat1.m22 + v;
            res.m23 = mat1.m23 + v;
            res.m24 = mat1.m24 + v;
            res.m31 = mat1.m31 + v;
            res.m32 = mat1.m32 + v;
            res.m33 = mat1.m33 + v;
            res.m34 = mat1.m34 + v;
            res.m41 = mat1.m41 + v;
            res.m42 = mat1.m42 + v;
            res.m43 = mat1.m43 + v;
            res.m44 = mat1.m44 + v;
            return res;
        }

        /// <summary>
        /// Matrix addition
        /// </summary>
        public static Matrix44D operator +(double v, Matrix44D mat1)
        {
            Matrix44D res;
            // This gives the same result as matrix + v.
            res.m11 = mat1.m11 + v;
            res.m12 = mat1.m12 + v;
            res.m13 = mat1.m13 + v;
            res.m14 = mat1.m14 + v;
            res.m21 = mat1.m21 + v;
            res.m22 = mat1.m22 + v;
            res.m23 = mat1.m23 + v;
            res.m24 = mat1.m24 + v;
            res.m31 = mat1.m31 + v;
            res.m32 = mat1.m32 + v;
            res.m33 = mat1.m33 + v;
            res.m34 = mat1.m34 + v;
            res.m41 = mat1.m41 + v;
            res.m42 = mat1.m42 + v;
            res.m43 = mat1.m43 + v;
            res.m44 = mat1.m44 + v;
            return res;
        }

        /// <summary>
        /// Matrix addition
        /// </summary>
        public static void Add(ref Matrix44D mat1, ref Matrix44D mat2, out Matrix44D result)
        {
            // Each element reads only its own position before writing it, so result may be the
            // same variable as mat1 or mat2.
            result.m11 = mat1.m11 + mat2.m11;
            result.m12 = mat1.m12 + mat2.m12;
            result.m13 = mat1.m13 + mat2.m13;
            result.m14 = mat1.m14 + mat2.m14;
            result.m21 = mat1.m21 + mat2.m21;
            result.m22 = mat1.m22 + mat2.m22;
            result.m23 = mat1.m23 + mat2.m23;
            result.m24 = mat1.m24 + mat2.m24;
            result.m31 = mat1.m31 + mat2.m31;
            result.m32 = mat1.m32 + mat2.m32;
            result.m33 = mat1.m33 + mat2.m33;
            result.m34 = mat1.m34 + mat2.m34;
            result.m41 = mat1.m41 + mat2.m41;
            result.m42 = mat1.m42 + mat2.m42;
            result.m43 = mat1.m43 + mat2.m43;
            result.m44 = mat1.m44 + mat2.m44;
        }

        /// <summary>
        /// Matrix addition
        /// </summary>
        public static Matrix44D Add(Matrix44D mat1, Matrix44D mat2)
        {
            Matrix44D res;
            res.m11 = mat1.m11 + mat2.m11;
            res.m12 = mat1.m12 + mat2.m12;
            res.m13 = mat1.m13 + mat2.m13;
            res.m14 = mat1.m14 + mat2.m14;
            res.m21 = mat1.m21 + mat2.m21;
            res.m22 = mat1.m22 + mat2.m22;
            res.m23 = mat1.m23 + mat2.m23;
            res.m24 = mat1.m24 + mat2.m24;
            res.m31 = mat1.m31 + mat2.m31;
            res.m32 = mat1.m32 + mat2.m32;
            res.m33 = mat1.m33 + mat2.m33;
            res.m34 = mat1.m34 + mat2.m34;
            res.m41 = mat1.m41 + mat2.m41;
            res.m42 = mat1.m42 + mat2.m42;
            res.m43 = mat1.m43 + mat2.m43;
            res.m44 = mat1.m44 + mat2.m44;
            return res;
        }

        /// <summary>
        /// Matrix addition
        /// </summary>
        public static void Add(ref Matrix44D mat1, double v, out Matrix44D result)
        {
            // v goes into every element, m44 included. Per-element writes let result alias mat1.
            result.m11 = mat1.m11 + v;
            result.m12 = mat1.m12 + v;
            result.m13 = mat1.m13 + v;
            result.m14 = mat1.m14 + v;
            result.m21 = mat1.m21 + v;
            result.m22 = mat1.m22 + v;
            result.m23 = mat1.m23 + v;
            result.m24 = mat1.m24 + v;
            result.m31 = mat1.m31 + v;
            result.m32 = mat1.m32 + v;
            result.m33 = mat1.m33 + v;
            result.m34 = mat1.m34 + v;
            result.m41 = mat1.m41 + v;
            result.m42 = mat1.m42 + v;
            result.m43 = mat1.m43 + v;
            result.m44 = mat1.m44 + v;
        }

        /// <summary>
        /// Matrix addition
        /// </summary>
        public static Matrix44D Add(Matrix44D mat1, double v)
        {
            Matrix44D res;
            res.m11 = mat1.m11 + v;
            res.m12 = mat1.m12 + v;
            res.m13 = mat1.m13 + v;
            res.m14 = mat1.m14 + v;
            res.m21 = mat1.m21 + v;
            res.m22 = mat1.m22 + v;
            res.m23 = mat1.m23 + v;
            res.m24 = mat1.m24 + v;
            res.m31 = mat1.m31 + v;
            res.m32 = mat1.m32 + v;
            res.m33 = mat1.m33 + v;
            res.m34 = mat1.m34 + v;
            res.m41 = mat1.m41 + v;
            res.m42 = mat1.m42 + v;
            res.m43 = mat1.m43 + v;
            res.m44 = mat1.m44 + v;
            return res;
        }

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static Matrix44D operator -(Matrix44D mat1, Matrix44D mat2)
		{
			Matrix44D res;
			res.m11 = mat1.m11 - mat2.m11;
			res.m12 = mat1.m12 - mat2.m12;
			res.m13 = mat1.m13 - mat2.m13;
			res.m14 = mat1.m14 - mat2.m14;
			res.m21 = mat1.m21 - mat2.m21;
			res.m22 = mat1.m22 - mat2.m22;
			res.m23 = mat1.m23 - mat2.m23;
			res.m24 = mat1.m24 - mat2.m24;
			res.m31 = mat1.m31 - mat2.m31;
			res.m32 = mat1.m32 - mat2.m32;
			res.m33 = mat1.m33 - mat2.m33;
			res.m34 = mat1.m34 - mat2.m34;
			res.m41 = mat1.m41 - mat2.m41;
			res.m42 = mat1.m42 - mat2.m42;
			res.m43 = mat1.m43 - mat2.m43;
			res.m44 = mat1.m44 - mat2.m44;
			return res;
		}

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static Matrix44D operator -(Matrix44D mat1, double v)
        {
            Matrix44D res;
            res.m11 = mat1.m11 - v;
            res.m12 = mat1.m12 - v;
            res.m13 = mat1.m13 - v;
            res.m14 = mat1.m14 - v;
            res.m21 = mat1.m21 - v;
            res.m22 = mat1.m22 - v;
            res.m23 = mat1.m23 - v;
            res.m24 = mat1.m24 - v;
            res.m31 = mat1.m31 - v;
            res.m32 = mat1.m32 - v;
            res.m33 = mat1.m33 - v;
            res.m34 = mat1.m34 - v;
            res.m41 = mat1.m41 - v;
            res.m42 = mat1.m42 - v;
            res.m43 = mat1.m43 - v;
            res.m44 = mat1.m44 - v;
            return res;
        }

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static Matrix44D operator -(double v, Matrix44D mat1)
        {
            Matrix44D res;
            res.m11 = v - mat1.m11;
            res.m12 = v - mat1.m12;
            res.m13 = v - mat1.m13;
            res.m14 = v - mat1.m14;
            res.m21 = v - mat1.m21;
            res.m22 = v - mat1.m22;
            res.m23 = v - mat1.m23;
            res.m24 = v - mat1.m24;
            res.m31 = v - mat1.m31;
            res.m32 = v - mat1.m32;
            res.m33 = v - mat1.m33;
            res.m34 = v - mat1.m34;
            res.m41 = v - mat1.m41;
            res.m42 = v - mat1.m42;
            res.m43 = v - mat1.m43;
            res.m44 = v - mat1.m44;
            return res;
        }

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static void Subtract(ref Matrix44D mat1, ref Matrix44D mat2, out Matrix44D result)
        {
            // Each element reads only its own position before writing it, so result may be the
            // same variable as mat1 or mat2.
            result.m11 = mat1.m11 - mat2.m11;
            result.m12 = mat1.m12 - mat2.m12;
            result.m13 = mat1.m13 - mat2.m13;
            result.m14 = mat1.m14 - mat2.m14;
            result.m21 = mat1.m21 - mat2.m21;
            result.m22 = mat1.m22 - mat2.m22;
            result.m23 = mat1.m23 - mat2.m23;
            result.m24 = mat1.m24 - mat2.m24;
            result.m31 = mat1.m31 - mat2.m31;
            result.m32 = mat1.m32 - mat2.m32;
            result.m33 = mat1.m33 - mat2.m33;
            result.m34 = mat1.m34 - mat2.m34;
            result.m41 = mat1.m41 - mat2.m41;
            result.m42 = mat1.m42 - mat2.m42;
            result.m43 = mat1.m43 - mat2.m43;
            result.m44 = mat1.m44 - mat2.m44;
        }

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static Matrix44D Subtract(Matrix44D mat1, Matrix44D mat2)
        {
            Matrix44D res;
            res.m11 = mat1.m11 - mat2.m11;
            res.m12 = mat1.m12 - mat2.m12;
            res.m13 = mat1.m13 - mat2.m13;
            res.m14 = mat1.m14 - mat2.m14;
            res.m21 = mat1.m21 - mat2.m21;
            res.m22 = mat1.m22 - mat2.m22;
            res.m23 = mat1.m23 - mat2.m23;
            res.m24 = mat1.m24 - mat2.m24;
            res.m31 = mat1.m31 - mat2.m31;
            res.m32 = mat1.m32 - mat2.m32;
            res.m33 = mat1.m33 - mat2.m33;
            res.m34 = mat1.m34 - mat2.m34;
            res.m41 = mat1.m41 - mat2.m41;
            res.m42 = mat1.m42 - mat2.m42;
            res.m43 = mat1.m43 - mat2.m43;
            res.m44 = mat1.m44 - mat2.m44;
            return res;
        }

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static void Subtract(ref Matrix44D mat1, double v, out Matrix44D result)
        {
            // v is subtracted from every element, m44 included. Per-element writes let result
            // alias mat1.
            result.m11 = mat1.m11 - v;
            result.m12 = mat1.m12 - v;
            result.m13 = mat1.m13 - v;
            result.m14 = mat1.m14 - v;
            result.m21 = mat1.m21 - v;
            result.m22 = mat1.m22 - v;
            result.m23 = mat1.m23 - v;
            result.m24 = mat1.m24 - v;
            result.m31 = mat1.m31 - v;
            result.m32 = mat1.m32 - v;
            result.m33 = mat1.m33 - v;
            result.m34 = mat1.m34 - v;
            result.m41 = mat1.m41 - v;
            result.m42 = mat1.m42 - v;
            result.m43 = mat1.m43 - v;
            result.m44 = mat1.m44 - v;
        }

        /// <summary>
        /// Matrix subtraction
        /// </summary>
        public static Matrix44D Subtract(Matrix44D mat1, double v)
        {
            Matrix44D res;
            res.m11 = mat1.m11 - v;
            res.m12 = mat1.m12 - v;
            res.m13 = mat1.m13 - v;
            res.m14 = mat1.m14 - v;
            res.m21 = mat1.m21 - v;
            res.m22 = mat1.m22 - v;
            res.m23 = mat1.m23 - v;
            res.m24 = mat1.m24 - v;
            res.m31 = mat1.m31 - v;
            res.m32 = mat1.m32 - v;
            res.m33 = mat1.m33 - v;
            res.m34 = mat1.m34 - v;
            res.m41 = mat1.m41 - v;
            res.m42 = mat1.m42 - v;
            res.m43 = mat1.m43 - v;
            res.m44 = mat1.m44 - v;
            return res;
        }

        /// <summary>
        /// Matrix multiplication
        /// </summary>
        /// <param name="mat1">left-hand operand</param>
        /// <param name="mat2">right-hand operand</param>
        public static Matrix44D operator *(Matrix44D mat1, Matrix44D mat2)
        {
            //Matrix multiplication is an associative operation, provided that they are conformable, that is, the number of columns in the 
            //left-hand factor equals the number of rows in the right-hand.
            double m11 = mat1.m11 * mat2.m11 + mat1.m12 * mat2.m21 + mat1.m13 * mat2.m31 + mat1.m14 * mat2.m41;
			// Vectors are rows multiplied on the left (see Transform), so in A * B the transform A
			// applies first. Example: CreateScale(2) * CreateTranslation(1, 0, 0) maps (1, 0, 0)
			// to (3, 0, 0); the reverse order gives (4, 0, 0).
			double m12 = mat1.m11 * mat2.m12 + mat1.m12 * mat2.m22 + mat1.m13 * mat2.m32 + mat1.m14 * mat2.m42;
			double m13 = mat1.m11 * mat2.m13 + mat1.m12 * mat2.m23 + mat1.m13 * mat2.m33 + mat1.m14 * mat2.m43;
			double m14 = mat1.m11 * mat2.m14 + mat1.m12 * mat2.m24 + mat1.m13 * mat2.m34 + mat1.m14 * mat2.m44;
			double m21 = mat1.m21 * mat2.m11 + mat1.m22 * mat2.m21 + mat1.m23 * mat2.m31 + mat1.m24 * mat2.m41;
			double m22 = mat1.m21 * mat2.m12 + mat1.m22 * mat2.m22 + mat1.m23 * mat2.m32 + mat1.m24 * mat2.m42;
			double m23 = mat1.m21 * mat2.m13 + mat1.m22 * mat2.m23 + mat1.m23 * mat2.m33 + mat1.m24 * mat2.m43;
			double m24 = mat1.m21 * mat2.m14 + mat1.m22 * mat2.m24 + mat1.m23 * mat2.m34 + mat1.m24 * mat2.m44;
			double m31 = mat1.m31 * mat2.m11 + mat1.m32 * mat2.m21 + mat1.m33 * mat2.m31 + mat1.m34 * mat2.m41;
			double m32 = mat1.m31 * mat2.m12 + mat1.m32 * mat2.m22 + mat1.m33 * mat2.m32 + mat1.m34 * mat2.m42;
			double m33 = mat1.m31 * mat2.m13 + mat1.m32 * mat2.m23 + mat1.m33 * mat2.m33 + mat1.m34 * mat2.m43;
			double m34 = mat1.m31 * mat2.m14 + mat1.m32 * mat2.m24 + mat1.m33 * mat2.m34 + mat1.m34 * mat2.m44;
			double m41 = mat1.m41 * mat2.m11 + mat1.m42 * mat2.m21 + mat1.m43 * mat2.m31 + mat1.m44 * mat2.m41;
			double m42 = mat1.m41 * mat2.m12 + mat1.m42 * mat2.m22 + mat1.m43 * mat2.m32 + mat1.m44 * mat2.m42;
			double m43 = mat1.m41 * mat2.m13 + mat1.m42 * mat2.m23 + mat1.m43 * mat2.m33 + mat1.m44 * mat2.m43;
			double m44 = mat1.m41 * mat2.m14 + mat1.m42 * mat2.m24 + mat1.m43 * mat2.m34 + mat1.m44 * mat2.m44;
            Matrix44D result;
			result.m11 = m11;
			result.m12 = m12;
			result.m13 = m13;
			result.m14 = m14;
			result.m21 = m21;
			result.m22 = m22;
			result.m23 = m23;
			result.m24 = m24;
			result.m31 = m31;
			result.m32 = m32;
			result.m33 = m33;
			result.m34 = m34;
			result.m41 = m41;
			result.m42 = m42;
			result.m43 = m43;
			result.m44 = m44;
			return result;
		}

		/// <summary>
		/// Multiply a matrix by scalar value
		/// </summary>
		public static Matrix44D operator *(Matrix44D mat1, double v)
		{
			Matrix44D res;
			// All sixteen entries are scaled, m44 included. Project's divide by w cancels the
			// factor, but Transform does not.
			res.m11 = mat1.m11 * v;
			res.m12 = mat1.m12 * v;
			res.m13 = mat1.m13 * v;
			res.m14 = mat1.m14 * v;
			res.m21 = mat1.m21 * v;
			res.m22 = mat1.m22 * v;
			res.m23 = mat1.m23 * v;
			res.m24 = mat1.m24 * v;
			res.m31 = mat1.m31 * v;
			res.m32 = mat1.m32 * v;
			res.m33 = mat1.m33 * v;
			res.m34 = mat1.m34 * v;
			res.m41 = mat1.m41 * v;
			res.m42 = mat1.m42 * v;
			res.m43 = mat1.m43 * v;
			res.m44 = mat1.m44 * v;
			return res;
		}

		/// <summary>
		/// Multiply a matrix by scalar value
		/// </summary>
		public static Matrix44D operator *(double v, Matrix44D mat1)
        {
            Matrix44D res;
            // This gives the same result as matrix * v, since element-wise scaling is commutative.
            res.m11 = mat1.m11 * v;
            res.m12 = mat1.m12 * v;
            res.m13 = mat1.m13 * v;
            res.m14 = mat1.m14 * v;
            res.m21 = mat1.m21 * v;
            res.m22 = mat1.m22 * v;
            res.m23 = mat1.m23 * v;
            res.m24 = mat1.m24 * v;
            res.m31 = mat1.m31 * v;
            res.m32 = mat1.m32 * v;
            res.m33 = mat1.m33 * v;
            res.m34 = mat1.m34 * v;
            res.m41 = mat1.m41 * v;
            res.m42 = mat1.m42 * v;
            res.m43 = mat1.m43 * v;
            res.m44 = mat1.m44 * v;
            return res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static Vec3DD operator *(Matrix44D mat1, Vec3DD v)
        {
            Vec3DD res;
            // v is treated as the row (x, y, z, 1) times the matrix, so row 4 adds the
            // translation. The fourth column is ignored and there is no divide by w; Project does
            // that.
            res.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            res.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            res.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;
            return res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static Vec3DD operator *(Vec3DD v, Matrix44D mat1)
        {
            Vec3DD res;
            // This gives the same result as Matrix * Vec3DD. Operand order does not matter: the
            // vector is always the row on the left.
            res.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            res.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            res.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;
            return res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static Vec3DF operator *(Matrix44D mat1, Vec3DF v)
        {
            Vec3DF res;
            // The float components are widened, summed in double and rounded to float once per
            // component.
            res.x = (float)(v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41);
            res.y = (float)(v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42);
            res.z = (float)(v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43);
            return res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static Vec3DF operator *(Vec3DF v, Matrix44D mat1)
        {
            Vec3DF res;
            // This gives the same result as Matrix * Vec3DF, with one rounding to float per
            // component.
            res.x = (float)(v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41);
            res.y = (float)(v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42);
            res.z = (float)(v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43);
            return res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static void Multiply(ref Matrix44D mat1, ref Vec3DD v, out Vec3DD result)
        {
            Vec3DD res;
            // The result is built in res first, so result may be the same variable as v.
            res.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            res.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            res.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;
            result = res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static Vec3DD Multiply(Matrix44D mat1, Vec3DD v)
        {
            Vec3DD res;
            res.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            res.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            res.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;
            return res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static void Multiply(ref Matrix44D mat1, ref Vec3DF v, out Vec3DF result)
        {
            Vec3DF res;
            // The result is built in res first, so result may be the same variable as v; it is
            // rounded to float once per component.
            res.x = (float)(v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41);
            res.y = (float)(v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42);
            res.z = (float)(v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43);
            result = res;
        }

        /// <summary>
        /// Multiplies a matrix with a vector.
        /// </summary>
        public static Vec3DF Multiply(Matrix44D mat1, Vec3DF v)
        {
            Vec3DF res;
            res.x = (float)(v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41);
            res.y = (float)(v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42);
            res.z = (float)(v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43);
            return res;
        }

        /// <summary>
        /// Multiply two matrices and replace the current instance with the result.
        /// </summary>
        /// <param name="mat1">The first matrix to multiply.</param>
        /// <param name="mat2">The second matrix to multiply.</param>
        /// <param name="result">The result of the calculation.</param>
        public static void Multiply(ref Matrix44D mat1, ref Matrix44D mat2, out Matrix44D result)
        {
            //Matrix multiplication is an associative operation, provided that they are conformable, that is, the number of columns in the left-hand factor equals the number of rows in the right-hand. 
            double m11 = mat1.m11 * mat2.m11 + mat1.m12 * mat2.m21 + mat1.m13 * mat2.m31 + mat1.m14 * mat2.m41;
            // All sixteen entries go into locals before result is written, so result may be the
            // same variable as mat1 or mat2.
            double m12 = mat1.m11 * mat2.m12 + mat1.m12 * mat2.m22 + mat1.m13 * mat2.m32 + mat1.m14 * mat2.m42;
            double m13 = mat1.m11 * mat2.m13 + mat1.m12 * mat2.m23 + mat1.m13 * mat2.m33 + mat1.m14 * mat2.m43;
            double m14 = mat1.m11 * mat2.m14 + mat1.m12 * mat2.m24 + mat1.m13 * mat2.m34 + mat1.m14 * mat2.m44;
            double m21 = mat1.m21 * mat2.m11 + mat1.m22 * mat2.m21 + mat1.m23 * mat2.m31 + mat1.m24 * mat2.m41;
            double m22 = mat1.m21 * mat2.m12 + mat1.m22 * mat2.m22 + mat1.m23 * mat2.m32 + mat1.m24 * mat2.m42;
            double m23 = mat1.m21 * mat2.m13 + mat1.m22 * mat2.m23 + mat1.m23 * mat2.m33 + mat1.m24 * mat2.m43;
            double m24 = mat1.m21 * mat2.m14 + mat1.m22 * mat2.m24 + mat1.m23 * mat2.m34 + mat1.m24 * mat2.m44;
            double m31 = mat1.m31 * mat2.m11 + mat1.m32 * mat2.m21 + mat1.m33 * mat2.m31 + mat1.m34 * mat2.m41;
            double m32 = mat1.m31 * mat2.m12 + mat1.m32 * mat2.m22 + mat1.m33 * mat2.m32 + mat1.m34 * mat2.m42;
            double m33 = mat1.m31 * mat2.m13 + mat1.m32 * mat2.m23 + mat1.m33 * mat2.m33 + mat1.m34 * mat2.m43;
            double m34 = mat1.m31 * mat2.m14 + mat1.m32 * mat2.m24 + mat1.m33 * mat2.m34 + mat1.m34 * mat2.m44;
            double m41 = mat1.m41 * mat2.m11 + mat1.m42 * mat2.m21 + mat1.m43 * mat2.m31 + mat1.m44 * mat2.m41;
            double m42 = mat1.m41 * mat2.m12 + mat1.m42 * mat2.m22 + mat1.m43 * mat2.m32 + mat1.m44 * mat2.m42;
            double m43 = mat1.m41 * mat2.m13 + mat1.m42 * mat2.m23 + mat1.m43 * mat2.m33 + mat1.m44 * mat2.m43;
            double m44 = mat1.m41 * mat2.m14 + mat1.m42 * mat2.m24 + mat1.m43 * mat2.m34 + mat1.m44 * mat2.m44;
            result.m11 = m11;
            result.m12 = m12;
            result.m13 = m13;
            result.m14 = m14;
            result.m21 = m21;
            result.m22 = m22;
            result.m23 = m23;
            result.m24 = m24;
            result.m31 = m31;
            result.m32 = m32;
            result.m33 = m33;
            result.m34 = m34;
            result.m41 = m41;
            result.m42 = m42;
            result.m43 = m43;
            result.m44 = m44;
        }

        /// <summary>
        /// Multiply two matrices.
        /// </summary>
        /// <param name="mat1">The first matrix to multiply.</param>
        /// <param name="mat2">The second matrix to multiply.</param>
        /// <returns>A new instance containing the result of the calculation.</returns>
        public static Matrix44D Multiply(Matrix44D mat1, Matrix44D mat2)
        {
            Matrix44D product;
            //	Matrix multiplication is an associative operation, provided that they are conformable, that is, the number of columns in the 
            //	left-hand factor equals the number of rows in the right-hand. 
            product.m11 = mat1.m11 * mat2.m11 + mat1.m12 * mat2.m21 + mat1.m13 * mat2.m31 + mat1.m14 * mat2.m41;
            // Writing product directly is fine here because mat1 and mat2 are copies.
            product.m12 = mat1.m11 * mat2.m12 + mat1.m12 * mat2.m22 + mat1.m13 * mat2.m32 + mat1.m14 * mat2.m42;
            product.m13 = mat1.m11 * mat2.m13 + mat1.m12 * mat2.m23 + mat1.m13 * mat2.m33 + mat1.m14 * mat2.m43;
            product.m14 = mat1.m11 * mat2.m14 + mat1.m12 * mat2.m24 + mat1.m13 * mat2.m34 + mat1.m14 * mat2.m44;
            product.m21 = mat1.m21 * mat2.m11 + mat1.m22 * mat2.m21 + mat1.m23 * mat2.m31 + mat1.m24 * mat2.m41;
            product.m22 = mat1.m21 * mat2.m12 + mat1.m22 * mat2.m22 + mat1.m23 * mat2.m32 + mat1.m24 * mat2.m42;
            product.m23 = mat1.m21 * mat2.m13 + mat1.m22 * mat2.m23 + mat1.m23 * mat2.m33 + mat1.m24 * mat2.m43;
            product.m24 = mat1.m21 * mat2.m14 + mat1.m22 * mat2.m24 + mat1.m23 * mat2.m34 + mat1.m24 * mat2.m44;
            product.m31 = mat1.m31 * mat2.m11 + mat1.m32 * mat2.m21 + mat1.m33 * mat2.m31 + mat1.m34 * mat2.m41;
            product.m32 = mat1.m31 * mat2.m12 + mat1.m32 * mat2.m22 + mat1.m33 * mat2.m32 + mat1.m34 * mat2.m42;
            product.m33 = mat1.m31 * mat2.m13 + mat1.m32 * mat2.m23 + mat1.m33 * mat2.m33 + mat1.m34 * mat2.m43;
            product.m34 = mat1.m31 * mat2.m14 + mat1.m32 * mat2.m24 + mat1.m33 * mat2.m34 + mat1.m34 * mat2.m44;
            product.m41 = mat1.m41 * mat2.m11 + mat1.m42 * mat2.m21 + mat1.m43 * mat2.m31 + mat1.m44 * mat2.m41;
            product.m42 = mat1.m41 * mat2.m12 + mat1.m42 * mat2.m22 + mat1.m43 * mat2.m32 + mat1.m44 * mat2.m42;
            product.m43 = mat1.m41 * mat2.m13 + mat1.m42 * mat2.m23 + mat1.m43 * mat2.m33 + mat1.m44 * mat2.m43;
            product.m44 = mat1.m41 * mat2.m14 + mat1.m42 * mat2.m24 + mat1.m43 * mat2.m34 + mat1.m44 * mat2.m44;
            return product;
        }

        /// <summary>
        /// Scales all the matrix components according to the specified scalar.
        /// </summary>
        public static void Multiply(ref Matrix44D mat1, double v, out Matrix44D result)
        {
            result.m11 = mat1.m11 * v;
            result.m12 = mat1.m12 * v;
            result.m13 = mat1.m13 * v;
            result.m14 = mat1.m14 * v;
            result.m21 = mat1.m21 * v;
            result.m22 = mat1.m22 * v;
            result.m23 = mat1.m23 * v;
            result.m24 = mat1.m24 * v;
            result.m31 = mat1.m31 * v;
            result.m32 = mat1.m32 * v;
            result.m33 = mat1.m33 * v;
            result.m34 = mat1.m34 * v;
            result.m41 = mat1.m41 * v;
            result.m42 = mat1.m42 * v;
            result.m43 = mat1.m43 * v;
            result.m44 = mat1.m44 * v;
        }

        /// <summary>
        /// Scales all the matrix components according to the specified scalar.
        /// </summary>
        public static Matrix44D Multiply(Matrix44D mat1, double v)
        {
            Matrix44D product;
            product.m11 = mat1.m11 * v;
            product.m12 = mat1.m12 * v;
            product.m13 = mat1.m13 * v;
            product.m14 = mat1.m14 * v;
            product.m21 = mat1.m21 * v;
            product.m22 = mat1.m22 * v;
            product.m23 = mat1.m23 * v;
            product.m24 = mat1.m24 * v;
            product.m31 = mat1.m31 * v;
            product.m32 = mat1.m32 * v;
            product.m33 = mat1.m33 * v;
            product.m34 = mat1.m34 * v;
            product.m41 = mat1.m41 * v;
            product.m42 = mat1.m42 * v;
            product.m43 = mat1.m43 * v;
            product.m44 = mat1.m44 * v;
            return product;
        }

        /// <summary>
        /// Component-wise matrix division
        /// </summary>
        public static Matrix44D operator /(Matrix44D mat1, Matrix44D mat2)
        {
            Matrix44D res;
            // This divides element by element; it is not multiplication by an inverse. Any zero in
            // mat2, such as the off-diagonal entries of Identity, gives infinity or NaN in that
            // slot.
            res.m11 = mat1.m11 / mat2.m11;
            res.m12 = mat1.m12 / mat2.m12;
            res.m13 = mat1.m13 / mat2.m13;
            res.m14 = mat1.m14 / mat2.m14;
            res.m21 = mat1.m21 / mat2.m21;
            res.m22 = mat1.m22 / mat2.m22;
            res.m23 = mat1.m23 / mat2.m23;
            res.m24 = mat1.m24 / mat2.m24;
            res.m31 = mat1.m31 / mat2.m31;
            res.m32 = mat1.m32 / mat2.m32;
            res.m33 = mat1.m33 / mat2.m33;
            res.m34 = mat1.m34 / mat2.m34;
            res.m41 = mat1.m41 / mat2.m41;
            res.m42 = mat1.m42 / mat2.m42;
            res.m43 = mat1.m43 / mat2.m43;
            res.m44 = mat1.m44 / mat2.m44;
            return res;
        }

		/// <summary>
		/// Divide a matrix by a scalar value
		/// </summary>
		public static Matrix44D operator /(Matrix44D mat1, double v)
        {
            // One reciprocal is followed by sixteen multiplies, so a result can differ from true
            // division in the last bit. v = 0 makes the reciprocal infinite: zero entries become
            // NaN and the others infinite.
            v = 1 / v;
			Matrix44D res;
			res.m11 = mat1.m11 * v;
			res.m12 = mat1.m12 * v;
			res.m13 = mat1.m13 * v;
			res.m14 = mat1.m14 * v;
			res.m21 = mat1.m21 * v;
			res.m22 = mat1.m22 * v;
			res.m23 = mat1.m23 * v;
			res.m24 = mat1.m24 * v;
			res.m31 = mat1.m31 * v;
			res.m32 = mat1.m32 * v;
			res.m33 = mat1.m33 * v;
			res.m34 = mat1.m34 * v;
			res.m41 = mat1.m41 * v;
			res.m42 = mat1.m42 * v;
			res.m43 = mat1.m43 * v;
			res.m44 = mat1.m44 * v;
			return res;
        }

		/// <summary>
		/// Divide a matrix by a scalar value
		/// </summary>
		public static Matrix44D operator /(double v, Matrix44D mat1)
        {
            Matrix44D res;
            res.m11 = v / mat1.m11;
            res.m12 = v / mat1.m12;
            res.m13 = v / mat1.m13;
            res.m14 = v / mat1.m14;
            res.m21 = v / mat1.m21;
            res.m22 = v / mat1.m22;
            res.m23 = v / mat1.m23;
            res.m24 = v / mat1.m24;
            res.m31 = v / mat1.m31;
            res.m32 = v / mat1.m32;
            res.m33 = v / mat1.m33;
            res.m34 = v / mat1.m34;
            res.m41 = v / mat1.m41;
            res.m42 = v / mat1.m42;
            res.m43 = v / mat1.m43;
            res.m44 = v / mat1.m44;
            return res;
        }

        /// <summary>
        /// Component-wise matrix division
        /// </summary>
        public static void Divide(ref Matrix44D mat1, ref Matrix44D mat2, out Matrix44D result)
        {
            // This is element-wise division with the same zero behavior: zeros in mat2 give
            // infinity or NaN.
            result.m11 = mat1.m11 / mat2.m11;
            result.m12 = mat1.m12 / mat2.m12;
            result.m13 = mat1.m13 / mat2.m13;
            result.m14 = mat1.m14 / mat2.m14;
            result.m21 = mat1.m21 / mat2.m21;
            result.m22 = mat1.m22 / mat2.m22;
            result.m23 = mat1.m23 / mat2.m23;
            result.m24 = mat1.m24 / mat2.m24;
            result.m31 = mat1.m31 / mat2.m31;
            result.m32 = mat1.m32 / mat2.m32;
            result.m33 = mat1.m33 / mat2.m33;
            result.m34 = mat1.m34 / mat2.m34;
            result.m41 = mat1.m41 / mat2.m41;
            result.m42 = mat1.m42 / mat2.m42;
            result.m43 = mat1.m43 / mat2.m43;
            result.m44 = mat1.m44 / mat2.m44;
        }

        /// <summary>
        /// Component-wise matrix division
        /// </summary>
        public static Matrix44D Divide(Matrix44D mat1, Matrix44D mat2)
        {
            Matrix44D res;
            res.m11 = mat1.m11 / mat2.m11;
            res.m12 = mat1.m12 / mat2.m12;
            res.m13 = mat1.m13 / mat2.m13;
            res.m14 = mat1.m14 / mat2.m14;
            res.m21 = mat1.m21 / mat2.m21;
            res.m22 = mat1.m22 / mat2.m22;
            res.m23 = mat1.m23 / mat2.m23;
            res.m24 = mat1.m24 / mat2.m24;
            res.m31 = mat1.m31 / mat2.m31;
            res.m32 = mat1.m32 / mat2.m32;
            res.m33 = mat1.m33 / mat2.m33;
            res.m34 = mat1.m34 / mat2.m34;
            res.m41 = mat1.m41 / mat2.m41;
            res.m42 = mat1.m42 / mat2.m42;
            res.m43 = mat1.m43 / mat2.m43;
            res.m44 = mat1.m44 / mat2.m44;
            return res;
        }

        /// <summary>
        /// Divide a matrix with a scalar.
        /// </summary>
        public static void Divide(ref Matrix44D mat1, double v, out Matrix44D result)
        {
            // The reciprocal is multiplied in, with the same rounding and v = 0 behavior as the /
            // operator. Per-element writes let result alias mat1.
            v = 1 / v;
            result.m11 = mat1.m11 * v;
            result.m12 = mat1.m12 * v;
            result.m13 = mat1.m13 * v;
            result.m14 = mat1.m14 * v;
            result.m21 = mat1.m21 * v;
            result.m22 = mat1.m22 * v;
            result.m23 = mat1.m23 * v;
            result.m24 = mat1.m24 * v;
            result.m31 = mat1.m31 * v;
            result.m32 = mat1.m32 * v;
            result.m33 = mat1.m33 * v;
            result.m34 = mat1.m34 * v;
            result.m41 = mat1.m41 * v;
            result.m42 = mat1.m42 * v;
            result.m43 = mat1.m43 * v;
            result.m44 = mat1.m44 * v;
        }

        /// <summary>
        /// Divide a matrix with a scalar.
        /// </summary>
        /// <param name="mat1">Left-hand operand.</param>
        /// <param name="v">Right-hand operand.</param>
        /// <returns></returns>
        public static Matrix44D Divide(Matrix44D mat1, double v)
        {
            // The reciprocal is multiplied in here too; v = 0 gives infinite or NaN entries.
            v = 1 / v;
            Matrix44D res;
            res.m11 = mat1.m11 * v;
            res.m12 = mat1.m12 * v;
            res.m13 = mat1.m13 * v;
            res.m14 = mat1.m14 * v;
            res.m21 = mat1.m21 * v;
            res.m22 = mat1.m22 * v;
            res.m23 = mat1.m23 * v;
            res.m24 = mat1.m24 * v;
            res.m31 = mat1.m31 * v;
            res.m32 = mat1.m32 * v;
            res.m33 = mat1.m33 * v;
            res.m34 = mat1.m34 * v;
            res.m41 = mat1.m41 * v;
            res.m42 = mat1.m42 * v;
            res.m43 = mat1.m43 * v;
            res.m44 = mat1.m44 * v;
            return res;
        }

        #endregion

        #region Functions

        #region CreateScale

        /// <summary>
        /// Build a scaling matrix
        /// </summary>
        /// <param name="xScale">Scale value for x-axis</param>
        /// <param name="yScale">Scale value for y-axis</param>
        /// <param name="zScale">Scale value for z-axis</param>
        /// <param name="result">A scaling matrix</param>
        public static void CreateScale(double xScale, double yScale, double zScale, out Matrix44D result)
        {
            // The translation row is zero and m44 is 1, so points are scaled about the origin.
            result.m11 = xScale;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = yScale;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = zScale;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Build a scaling matrix
        /// </summary>
        /// <param name="xScale">Scale value for x-axis</param>
        /// <param name="yScale">Scale value for y-axis</param>
        /// <param name="zScale">Scale value for z-axis</param>
        /// <returns>A scaling matrix</returns>
        public static Matrix44D CreateScale(double xScale, double yScale, double zScale)
        {
            Matrix44D result;
            CreateScale(xScale, yScale, zScale, out result);
            return result;
        }

        /// <summary>
        /// Build a scaling matrix
        /// </summary>
        /// <param name="scale">Single scale factor for x,y and z axes</param>
        /// <param name="result">A scaling matrix</param>
        public static void CreateScale(ref Vec3DD scale, out Matrix44D result)
        {
            // This builds the same matrix as the three-factor overload, with the factors taken
            // from scale.x, scale.y and scale.z.
            result.m11 = scale.x;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = scale.y;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = scale.z;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Build a scaling matrix
        /// </summary>
        /// <param name="scale">Single scale factor for x,y and z axes</param>
        /// <returns>A scaling matrix</returns>
        public static Matrix44D CreateScale(Vec3DD scale)
        {
            Matrix44D result;
            CreateScale(ref scale, out result);
            return result;
        }

        /// <summary>
        /// Build a scaling matrix
        /// </summary>
        /// <param name="scale">Single scale factor for x,y and z axes</param>
        /// <param name="result">A scaling matrix</param>
        public static void CreateScale(double scale, out Matrix44D result)
        {
            // This is a uniform scale about the origin; m44 stays 1.
            result.m11 = scale;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = scale;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = scale;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Build a scaling matrix
        /// </summary>
        /// <param name="scale">Single scale factor for x,y and z axes</param>
        /// <returns>A scaling matrix</returns>
        public static Matrix44D CreateScale(double scale)
        {
            Matrix44D result;
            CreateScale(scale, out result);
            return result;
        }

        #endregion

        #region CreateRotation[XYZ]

        /// <summary>
        /// Builds a rotation matrix for a rotation around the z-axis.
        /// </summary>
        /// <param name="radians">The counter-clockwise angle in radians.</param>
        /// <param name="result">The resulting Matrix44D instance.</param>
        public static void CreateRotationZ(double radians, out Matrix44D result)
        {
            // Under the row-vector convention the x axis (1, 0, 0) becomes (cos, sin, 0), so at
            // pi/2 x turns into y.
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            result.m11 = cos;
            result.m12 = sin;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = -sin;
            result.m22 = cos;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = 1.0d;
            result.m34 = 0.0d;
            result.m41 = 0.0d; ;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Builds a rotation matrix for a rotation around the z-axis.
        /// </summary>
        /// <param name="radians">The counter-clockwise angle in radians.</param>
        /// <returns>A Matrix44D instance.</returns>
        public static Matrix44D CreateRotationZ(double radians)
        {
            // This builds the same matrix as the out overload: x turns toward y for positive
            // angles.
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            Matrix44D result;
            result.m11 = cos;
            result.m12 = sin;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = -sin;
            result.m22 = cos;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = 1.0d;
            result.m34 = 0.0d;
            result.m41 = 0.0d; ;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
            return result;
        }

        /// <summary>
        /// Builds a rotation matrix for a rotation around the y-axis.
        /// </summary>
        /// <param name="radians">The counter-clockwise angle in radians.</param>
        /// <param name="result">The resulting Matrix44D instance.</param>
        public static void CreateRotationY(double radians, out Matrix44D result)
        {
            // Here (1, 0, 0) becomes (cos, 0, -sin) and (0, 0, 1) becomes (sin, 0, cos), so at
            // pi/2 z turns into x.
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            result.m11 = cos;
            result.m12 = 0.0d;
            result.m13 = -sin;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = 1.0d;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = sin;
            result.m32 = 0.0d;
            result.m33 = cos;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Builds a rotation matrix for a rotation around the y-axis.
        /// </summary>
        /// <param name="radians">The counter-clockwise angle in radians.</param>
        /// <returns>A Matrix44D instance.</returns>
        public static Matrix44D CreateRotationY(double radians)
        {
            // This builds the same matrix as the out overload: z turns toward x for positive
            // angles.
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            Matrix44D result;
            result.m11 = cos;
            result.m12 = 0.0d;
            result.m13 = -sin;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = 1.0d;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = sin;
            result.m32 = 0.0d;
            result.m33 = cos;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
            return result;
        }

        /// <summary>
        /// Builds a rotation matrix for a rotation around the x-axis.
        /// </summary>
        /// <param name="radians">The counter-clockwise angle in radians.</param>
        /// <param name="result">The resulting Matrix44D instance.</param>
        public static void CreateRotationX(double radians, out Matrix44D result)
        {
            // Here (0, 1, 0) becomes (0, cos, sin), so at pi/2 y turns into z.
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            result.m11 = 1.0d;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = cos;
            result.m23 = sin;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = -sin;
            result.m33 = cos;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Builds a rotation matrix for a rotation around the x-axis.
        /// </summary>
        /// <param name="radians">The counter-clockwise angle in radians.</param>
        /// <returns>A Matrix44D instance.</returns>
        public static Matrix44D CreateRotationX(double radians)
        {
            // This builds the same matrix as the out overload: y turns toward z for positive
            // angles.
            double cos = System.Math.Cos(radians);
            double sin = System.Math.Sin(radians);
            Matrix44D result;
            result.m11 = 1.0d;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = cos;
            result.m23 = sin;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = -sin;
            result.m33 = cos;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
            return result;
        }

        #endregion

        #region SelfScale

        /// <summary>
        /// Scales the rotational part of this matrix column-wise by the given factors.
        /// </summary>
        /// <param name="scale">Scale factors for x, y and z</param>
        public void SelfScale(ref Vec3DD scale)
        {
            // Each axis row is multiplied by its own factor, so AxisX grows by scale.x. The
            // translation row and fourth column stay as they are. When the fourth column is (0, 0,
            // 0, 1), this equals CreateScale(scale) * this, a scale in object space applied before
            // the existing transform.
            m11 *= scale.x;
            m21 *= scale.y;
            m31 *= scale.z;
            m12 *= scale.x;
            m22 *= scale.y;
            m32 *= scale.z;
            m13 *= scale.x;
            m23 *= scale.y;
            m33 *= scale.z;
        }

        /// <summary>
        /// Scales the rotational part of this matrix column-wise by the given factors.
        /// </summary>
        /// <param name="sx">Scale factor for x</param>
        /// <param name="sy">Scale factor for y</param>
        /// <param name="sz">Scale factor for z</param>
        public void SelfScale(double sx, double sy, double sz)
        {
            // This scales the same rows as the Vec3DD overload: row 1 by sx, row 2 by sy and row 3
            // by sz.
            m11 *= sx;
            m21 *= sy;
            m31 *= sz;
            m12 *= sx;
            m22 *= sy;
            m32 *= sz;
            m13 *= sx;
            m23 *= sy;
            m33 *= sz;
        }

        #endregion

        #region CreatePerspectiveFOV

        /// <summary>
        /// Creates a perspective projection matrix.
        /// </summary>
        /// <param name="fovy">Angle of the field of view in the y direction (in radians)</param>
        /// <param name="aspect">Aspect ratio of the view (width / height)</param>
        /// <param name="zn">Distance to the near z-plane</param>
        /// <param name="zf">distance to the far z-plane</param>
        /// <param name="result">A new projection matrix</param>
        public static void CreatePerspectiveFOV(double fovy, double aspect, double znear, double zfar, out Matrix44D result)
        {
            // yScale is the cotangent of fovy / 2. Example: fovy = pi/2 gives 1, and aspect 2 then
            // gives xScale 0.5. A fovy of 0 makes the tangent 0 and the scale infinite.
            double yScale = 1.0f / System.Math.Tan(fovy * 0.5f);
            double xScale = yScale / aspect;
            result.m11 = xScale;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = yScale;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            // With m34 = 1, w becomes the view depth z. After dividing by it, depth znear maps to
            // 0 and zfar to 1. Example: znear 1 and zfar 101 give m33 = 1.01 and m43 = -1.01, so z
            // = 101 gives (102.01 - 1.01) / 101 = 1. znear must differ from zfar.
            result.m33 = zfar / (zfar - znear);
            result.m34 = 1.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = -znear * zfar / (zfar - znear);
            result.m44 = 0.0d;
        }

        /// <summary>
        /// Creates a perspective projection matrix.
        /// </summary>
        /// <param name="fovy">Angle of the field of view in the y direction (in radians)</param>
        /// <param name="aspect">Aspect ratio of the view (width / height)</param>
        /// <param name="zn">Distance to the near z-plane</param>
        /// <param name="zf">distance to the far z-plane</param>
        /// <returns>A new projection matrix</returns>
        public static Matrix44D CreatePerspectiveFOV(double fovy, double aspect, double znear, double zfar)
        {
            Matrix44D result;
            CreatePerspectiveFOV(fovy, aspect, znear, zfar, out result);
            return result;
        }

        #endregion

        #region CreatePerspective

        /// <summary>
        /// Creates a perspective projection matrix.
        /// </summary>
        /// <param name="width">The width of the Frustum</param>
        /// <param name="height">The height of the Frustum</param>
        /// <param name="zn">Distance to the near z-plane.</param>
        /// <param name="zf">Distance to the far z-plane.</param>
        /// <param name="result">A new projection matrix</param>
        public static void CreatePerspective(double width, double height, double znear, double zfar, out Matrix44D result)
        {
            // width and height are the view size at the near plane. A point at depth znear with x
            // = width / 2 gives x = znear and w = znear, so 1 after the divide.
            result.m11 = 2.0d * znear / width;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = 2.0d * znear / height;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = zfar / (zfar - znear);
            result.m34 = 1.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            // znear*zfar / (znear - zfar) equals -znear*zfar / (zfar - znear) in
            // CreatePerspectiveFOV, so both share the 0 to 1 depth mapping.
            result.m43 = znear * zfar / (znear - zfar);
            result.m44 = 0.0d;
        }

        /// <summary>
        /// Creates a perspective projection matrix.
        /// </summary>
        /// <param name="width">The width of the Frustum</param>
        /// <param name="height">The height of the Frustum</param>
        /// <param name="zn">Distance to the near z-plane.</param>
        /// <param name="zf">Distance to the far z-plane.</param>
        /// <returns>A new projection matrix</returns>
        public static Matrix44D CreatePerspective(double width, double height, double znear, double zfar)
        {
            Matrix44D result;
            CreatePerspective(width, height, znear, zfar, out result);
            return result;
        }

        #endregion

        #region CreateOrthograpic

        /// <summary>
        /// Creates an orthographic projection matrix.
        /// </summary>
        /// <param name="width">Width of the view volume</param>
        /// <param name="height">Height of the view volume</param>
        /// <param name="zn">Distance to the near z-plane</param>
        /// <param name="zf">Distance to the far z-plane</param>
        /// <param name="result">A new projection matrix</param>
        public static void CreateOrthograpic(double width, double height, double znear, double zfar, out Matrix44D result)
        {
            // x in [-width/2, width/2] maps to [-1, 1], and y likewise with height, centered on
            // the origin.
            result.m11 = 2.0d / width;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = 2.0d / height;
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            // Depth znear maps to 0 and zfar to 1, and w stays 1. Example: znear 1 and zfar 11
            // give m33 = 0.1 and m43 = -0.1, so z = 11 gives 1.1 - 0.1 = 1.
            result.m33 = 1.0d / (zfar - znear);
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = -znear / (zfar - znear);
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Creates an orthographic projection matrix.
        /// </summary>
        /// <param name="width">Width of the view volume</param>
        /// <param name="height">Height of the view volume</param>
        /// <param name="zn">Distance to the near z-plane</param>
        /// <param name="zf">Distance to the far z-plane</param>
        /// <returns>A new projection matrix</returns>
        public static Matrix44D CreateOrthograpic(double width, double height, double znear, double zfar)
        {
            Matrix44D result;
            CreateOrthograpic(width, height, znear, zfar, out result);
            return result;
        }

        /// <summary>
        /// Creates an orthographic projection matrix.
        /// </summary>
        public static Matrix44D CreateOrthograpic(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax)
        {
            // Starting from Identity leaves the off-diagonal and fourth-column entries at zero.
            Matrix44D result = Identity;

            // Each axis maps its min to -1 and max to 1, and z maps zmin to 0 and zmax to 1.
            // Example: xmin 0 and xmax 4 give m11 = 0.5 and m41 = -1, so x = 0 maps to -1 and x =
            // 4 to 1. Equal min and max divide by zero.
            result.m11 = 2.0d / (xmax - xmin);
            result.m22 = 2.0d / (ymax - ymin);
            result.m33 = 1.0d / (zmax - zmin);
            result.m41 = (xmin + xmax) / (xmin - xmax);
            result.m42 = (ymin + ymax) / (ymin - ymax);
            result.m43 = zmin / (zmin - zmax);
            result.m44 = 1d;
            return result;
        }

        /// <summary>
        /// Creates an orthographic projection matrix.
        /// </summary>
        public static void CreateOrthograpic(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax, out Matrix44D res)
        {
            res = Identity;

            // This is the same mapping as the returning overload, written into res.
            res.m11 = 2.0d / (xmax - xmin);
            res.m22 = 2.0d / (ymax - ymin);
            res.m33 = 1.0d / (zmax - zmin);
            res.m41 = (xmin + xmax) / (xmin - xmax);
            res.m42 = (ymin + ymax) / (ymin - ymax);
            res.m43 = zmin / (zmin - zmax);
            res.m44 = 1d;

        }

        #endregion

        #region CreateOrthographicOffCenter

        /// <summary>
        /// Creates an orthographic perspective matrix from the given view volume dimensions.
        /// </summary>
        /// <param name="left">Minimum X-value of the view volume.</param>
        /// <param name="right">Maximum X-value of the view volume.</param>
        /// <param name="bottom">Minimum Y-value of the view volume.</param>
        /// <param name="top">Maximum Y-value of the view volume.</param>
        /// <param name="znear">Minimum Z-value of the view volume.</param>
        /// <param name="zfar">Maximum Z-value of the view volume.</param>
        /// <param name="result">A new orthographic projection matrix.</param>
        public static Matrix44D CreateOrthographicOffCenter(double left, double right, double bottom, double top, double zNearPlane, double zFarPlane)
        {
            Matrix44D result;
            // Unlike CreateOrthograpic, depth -zNearPlane maps to 0 and -zFarPlane to 1, so
            // visible points have negative z. Example: planes 1 and 11 give m33 = m43 = -0.1, and
            // z = -11 maps to 1.1 - 0.1 = 1.
            result.m11 = 2.0d / (right - left);
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = 2.0d / (top - bottom);
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = 1.0d / (zNearPlane - zFarPlane);
            result.m34 = 0.0d;
            // left maps to -1 and right to 1; bottom maps to -1 and top to 1. Example: left 0 and
            // right 4 give m41 = 4 / -4 = -1.
            result.m41 = (left + right) / (left - right);
            result.m42 = (top + bottom) / (bottom - top);
            result.m43 = zNearPlane / (zNearPlane - zFarPlane);
            result.m44 = 1.0d;
            return result;
        }

        /// <summary>
        /// Creates an orthographic perspective matrix from the given view volume dimensions.
        /// </summary>
        /// <param name="left">Minimum X-value of the view volume.</param>
        /// <param name="right">Maximum X-value of the view volume.</param>
        /// <param name="bottom">Minimum Y-value of the view volume.</param>
        /// <param name="top">Maximum Y-value of the view volume.</param>
        /// <param name="znear">Minimum Z-value of the view volume.</param>
        /// <param name="zfar">Maximum Z-value of the view volume.</param>
        /// <param name="result">A new orthographic projection matrix.</param>
        public static void CreateOrthographicOffCenter(double left, double right, double bottom, double top, double zNearPlane, double zFarPlane, out Matrix44D result)
        {
            // This is the same mapping as the returning overload.
            result.m11 = 2.0d / (right - left);
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;
            result.m21 = 0.0d;
            result.m22 = 2.0d / (top - bottom);
            result.m23 = 0.0d;
            result.m24 = 0.0d;
            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = 1.0d / (zNearPlane - zFarPlane);
            result.m34 = 0.0d;
            result.m41 = (left + right) / (left - right);
            result.m42 = (top + bottom) / (bottom - top);
            result.m43 = zNearPlane / (zNearPlane - zFarPlane);
            result.m44 = 1.0d;
        }

        #endregion

        #region public static void Transpose(ref Matrix44D matrix, out Matrix44D result)

        /// <summary>
        /// Calculate the transpose of the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix to transpose.</param>
        /// <param name="result">The result of the calculation.</param>
        public static void Transpose(ref Matrix44D matrix, out Matrix44D result)
        {
            // Every element is read into a local before any write, so result may be the same
            // variable as matrix.
            double m11 = matrix.m11;
            double m12 = matrix.m12;
            double m13 = matrix.m13;
            double m14 = matrix.m14;

            double m21 = matrix.m21;
            double m22 = matrix.m22;
            double m23 = matrix.m23;
            double m24 = matrix.m24;

            double m31 = matrix.m31;
            double m32 = matrix.m32;
            double m33 = matrix.m33;
            double m34 = matrix.m34;

            double m41 = matrix.m41;
            double m42 = matrix.m42;
            double m43 = matrix.m43;
            double m44 = matrix.m44;

            result.m11 = m11;
            result.m12 = m21;
            result.m13 = m31;
            result.m14 = m41;
            result.m21 = m12;
            result.m22 = m22;
            result.m23 = m32;
            result.m24 = m42;
            result.m31 = m13;
            result.m32 = m23;
            result.m33 = m33;
            result.m34 = m43;
            result.m41 = m14;
            result.m42 = m24;
            result.m43 = m34;
            result.m44 = m44;
        }

        public void SelfTranspose()
        {
            // The diagonal is its own transpose and is left alone; only the twelve off-diagonal
            // entries swap.
            double m12 = this.m12;
            double m13 = this.m13;
            double m14 = this.m14;

            double m21 = this.m21;
            double m23 = this.m23;
            double m24 = this.m24;

            double m31 = this.m31;
            double m32 = this.m32;
            double m34 = this.m34;

            double m41 = this.m41;
            double m42 = this.m42;
            double m43 = this.m43;

            this.m12 = m21;
            this.m13 = m31;
            this.m14 = m41;
            this.m21 = m12;
            this.m23 = m32;
            this.m24 = m42;
            this.m31 = m13;
            this.m32 = m23;
            this.m34 = m43;
            this.m41 = m14;
            this.m42 = m24;
            this.m43 = m34;
        }


        /// <summary>
        /// Calculate the transpose of the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix to transpose.</param>
        /// <returns>The result of the calculation.</returns>
        public static Matrix44D Transpose(Matrix44D matrix)
        {
            Matrix44D result;

            // The values are copied out first, as in the ref overload, although matrix is already
            // a copy here.
            double m11 = matrix.m11;
            double m12 = matrix.m12;
            double m13 = matrix.m13;
            double m14 = matrix.m14;

            double m21 = matrix.m21;
            double m22 = matrix.m22;
            double m23 = matrix.m23;
            double m24 = matrix.m24;

            double m31 = matrix.m31;
            double m32 = matrix.m32;
            double m33 = matrix.m33;
            double m34 = matrix.m34;

            double m41 = matrix.m41;
            double m42 = matrix.m42;
            double m43 = matrix.m43;
            double m44 = matrix.m44;

            result.m11 = m11;
            result.m21 = m12;
            result.m31 = m13;
            result.m41 = m14;
            result.m12 = m21;
            result.m22 = m22;
            result.m32 = m23;
            result.m42 = m24;
            result.m13 = m31;
            result.m23 = m32;
            result.m33 = m33;
            result.m43 = m34;
            result.m14 = m41;
            result.m24 = m42;
            result.m34 = m43;
            result.m44 = m44;
            return result;
        }

        #endregion

        #region CreateWorld

        /// <summary>
        /// Creates a model matrix.
        /// </summary>
        /// <param name="position">Position of the object.</param>
        /// <param name="forward">Forward vector of the object.</param>
        /// <param name="up">Upward vector of the object.</param>
        /// <param name="result">The model matrix.</param>
        public static void CreateWorld(ref Vec3DD position, ref Vec3DD forward, ref Vec3DD up, out Matrix44D result)
        {
            // The locals hold forward (x), right (y) and up (z). They are stored as rows (right,
            // up, forward), so local +z points along forward. forward must not be parallel to up,
            // or the cross product is zero and no basis results.
            var x = forward.Normalize();
            Vec3DD.Cross(ref up, ref x, out var y);
            y.SelfNormalize();
            // Up is recomputed from forward and the new right vector, so it is exactly
            // perpendicular to both even when the given up is not.
            Vec3DD.Cross(ref x, ref y, out var z);
            z.SelfNormalize();

            result.m11 = y.x;
            result.m12 = y.y;
            result.m13 = y.z;
            result.m14 = 0d;

            result.m21 = z.x;
            result.m22 = z.y;
            result.m23 = z.z;
            result.m24 = 0d;

            result.m31 = x.x;
            result.m32 = x.y;
            result.m33 = x.z;
            result.m34 = 0d;

            // The position becomes the translation row. The fourth column stays (0, 0, 0, 1), so
            // the matrix is affine.
            result.m41 = position.x;
            result.m42 = position.y;
            result.m43 = position.z;
            result.m44 = 1d;
        }

        /// <summary>
        /// Creates a model matrix.
        /// </summary>
        /// <param name="position">Position of the object.</param>
        /// <param name="forward">Forward vector of the object.</param>
        /// <param name="up">Upward vector of the object.</param>
        /// <returns>The model matrix.</returns>
        public static Matrix44D CreateWorld(Vec3DD position, Vec3DD forward, Vec3DD up)
        {
            Matrix44D result;
            CreateWorld(ref position, ref forward, ref up, out result);
            return result;
        }

        #endregion

        #region CreateTranslation

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="x">X translation.</param>
        /// <param name="y">Y translation.</param>
        /// <param name="z">Z translation.</param>
        /// <param name="result">The resulting Matrix44D instance.</param>
        public static void CreateTranslation(double x, double y, double z, out Matrix44D result)
        {
			// The translation sits in row 4 because vectors multiply as rows from the left.
			result.m11 = 1.0d;
			result.m12 = 0.0d;
			result.m13 = 0.0d;
            result.m14 = 0.0d;

			result.m21 = 0.0d;
			result.m22 = 1.0d;
			result.m23 = 0.0d;
			result.m24 = 0.0d;

			result.m31 = 0.0d;
			result.m32 = 0.0d;
			result.m33 = 1.0d;
			result.m34 = 0.0d;

			result.m41 = x;
			result.m42 = y;
			result.m43 = z;
			result.m44 = 1.0d;
        }

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="x">X translation.</param>
        /// <param name="y">Y translation.</param>
        /// <param name="z">Z translation.</param>
        /// <returns>A new Matrix44D instance.</returns>
        public static Matrix44D CreateTranslation(double x, double y, double z)
        {
            Matrix44D result;
            CreateTranslation(x, y, z, out result);
            return result;
        }

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="position">The translation.</param>
        /// <param name="result">The resulting Matrix44D instance.</param>
        public static void CreateTranslation(ref Vec3DD position, out Matrix44D result)
		{
            // This builds the same layout as the three-value overload, with the translation taken
            // from position.
            result.m11 = 1.0d;
            result.m12 = 0.0d;
            result.m13 = 0.0d;
            result.m14 = 0.0d;

            result.m21 = 0.0d;
            result.m22 = 1.0d;
            result.m23 = 0.0d;
            result.m24 = 0.0d;

            result.m31 = 0.0d;
            result.m32 = 0.0d;
            result.m33 = 1.0d;
            result.m34 = 0.0d;

            result.m41 = position.x;
            result.m42 = position.y;
            result.m43 = position.z;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="position">The translation.</param>
        /// <returns>A new Matrix44D instance.</returns>
        public static Matrix44D CreateTranslation(Vec3DD position)
        {
            Matrix44D result;
            CreateTranslation(ref position, out result);
            return result;
        }

        #endregion

        #region CreateLookAt

        /// <summary>
        /// Create a "look at" matrix for a camera, to face a target from a position and an define "up".
        /// </summary>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraTarget">The target which should be looked at.</param>
        /// <param name="cameraUpVector">The upward normal vector used as reference for interpolation operations when looking at.</param>
        /// <param name="result">The resulting Matrix44D instance.</param>
        public static void CreateLookAt(ref Vec3DD cameraPosition, ref Vec3DD cameraTarget, ref Vec3DD cameraUpVector, out Matrix44D result)
        {
            // z is the viewing direction toward the target, so points in front of the camera get
            // positive z, as CreatePerspectiveFOV expects. A target equal to the position, or a
            // view direction parallel to cameraUpVector, yields a zero vector and no basis.
            Vec3DD.Subtract(ref cameraTarget, ref cameraPosition, out var z);
            z.SelfNormalize();

            Vec3DD.Cross(ref cameraUpVector, ref z, out var x);
            x.SelfNormalize();

            // y is rebuilt from z and x so it is exactly perpendicular to both, even when
            // cameraUpVector is not perpendicular to the view direction.
            Vec3DD.Cross(ref z, ref x, out var y);
            y.SelfNormalize();

            // The camera axes are stored as columns, the transpose of the camera orientation. For
            // orthonormal axes that transpose is the inverse rotation, which a view matrix needs.
            result.m11 = x.x;
            result.m12 = y.x;
            result.m13 = z.x;
            result.m14 = 0d;
            result.m21 = x.y;
            result.m22 = y.y;
            result.m23 = z.y;
            result.m24 = 0d;
            result.m31 = x.z;
            result.m32 = y.z;
            result.m33 = z.z;
            result.m34 = 0d;
            // The translation is minus the camera position expressed in the camera axes, so the
            // camera position maps to the origin. Example: a camera at (0, 0, -5) looking at the
            // origin with up (0, 1, 0) gives identity axes and m43 = 5, so the origin lands 5
            // units ahead.
            result.m41 = -Vec3DD.Dot(ref x, ref cameraPosition);
            result.m42 = -Vec3DD.Dot(ref y, ref cameraPosition);
            result.m43 = -Vec3DD.Dot(ref z, ref cameraPosition);
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Create a "look at" matrix for a camera, to face a target from a position and an define "up".
        /// </summary>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraTarget">The target which should be looked at.</param>
        /// <param name="cameraUpVector">
        /// The upward normal vector used as reference for interpolation operations when looking
        /// at the target.
        /// </param>
        /// <returns>The resulting Matrix44D instance.</returns>
        public static Matrix44D CreateLookAt(Vec3DD cameraPosition, Vec3DD cameraTarget, Vec3DD cameraUpVector)
        {
            Matrix44D result;
            CreateLookAt(ref cameraPosition, ref cameraTarget, ref cameraUpVector, out result);
            return result;
        }

		#endregion

		#region CreateObjectLookAt

		/// <summary>
		/// Creates a new Matrix44D that rotates around an object
		/// </summary>
		/// <param name="cameraPosition">The position the object is to be observed from</param>
		/// <param name="cameraTarget">The object to orbit around</param>
		/// <param name="result">The new object transformation matrix</param>
		public static void CreateObjectLookAt(ref Vec3DD cameraPosition, ref Vec3DD cameraTarget, ref Vec3DD cameraUpVector, out Matrix44D result)
        {
            Vec3DD.Subtract(ref cameraTarget, ref cameraPosition, out var z);
            z.SelfNormalize();

            Vec3DD.Cross(ref cameraUpVector, ref z, out var x);
            x.SelfNormalize();

            Vec3DD.Cross(ref z, ref x, out var y);
            y.SelfNormalize();

            // These are the same axes as CreateLookAt but stored as rows and without translation,
            // so this is the transpose of that view rotation. Local +z turns toward cameraTarget.
            result.m11 = x.x;
            result.m12 = x.y;
            result.m13 = x.z;
            result.m14 = 0.0d;
            result.m21 = y.x;
            result.m22 = y.y;
            result.m23 = y.z;
            result.m24 = 0.0d;
            result.m31 = z.x;
            result.m32 = z.y;
            result.m33 = z.z;
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

		/// <summary>
		/// Creates a new Matrix44D that rotates around an object
		/// </summary>
		/// <param name="cameraPosition">The position the object is to be observed from</param>
		/// <param name="cameraTarget">The object to orbit around</param>
		/// <param name="cameraUpVector">The upward normal vector used as reference for interpolation operations when looking / at the target.</param>
		/// <returns>the new object transformation matrix</returns>
		public static Matrix44D CreateObjectLookAt(Vec3DD cameraPosition, Vec3DD cameraTarget, Vec3DD cameraUpVector)
        {
            Matrix44D result;
            CreateObjectLookAt(ref cameraPosition, ref cameraTarget, ref cameraUpVector, out result);
            return result;
        }

        #endregion

        #region CreateFromAxisAngle

        /// <summary>
        /// Build a rotation matrix from the specified axis/angle rotation.
        /// </summary>
        /// <param name="axis">The axis to rotate about.</param>
        /// <param name="angle">Angle in radians to rotate counter-clockwise (looking in the direction of the given axis).</param>
        /// <param name="result">A matrix instance.</param>
        public static void CreateFromAxisAngle(ref Vec3DD axis, double angle, out Matrix44D result)
        {
            //a: angle
            //x, y, z: unit vector for axis.
            //
            //Rotation matrix M can compute by using below equation.
            //
            //        T               T
            //  M = uu + (cos a)( I-uu ) + (sin a)S
            //
            //Where:
            //
            //  u = ( x, y, z )
            //
            //      [  0 -z  y ]
            //  S = [  z  0 -x ]
            //      [ -y  x  0 ]
            //
            //      [ 1 0 0 ]
            //  I = [ 0 1 0 ]
            //      [ 0 0 1 ]
            //
            //Source: http://www.gamedev.net/reference/articles/article1199.asp

            double axisX = axis.x, axisY = axis.y, axisZ = axis.z;
            // axis must be unit length; it is not normalized here, and a longer axis gives a
            // matrix that is no longer a pure rotation. Example: axis (0, 0, 1) gives m11 = cos,
            // m12 = sin and m21 = -sin, matching CreateRotationZ.
            double cos = System.Math.Cos(angle);
            double sin = System.Math.Sin(angle);

            // These products are shared by the symmetric part uu^T(1 - cos a) of the formula
            // above.
            double xx = axisX * axisX;
            double yy = axisY * axisY;
            double zz = axisZ * axisZ;
            double xy = axisX * axisY;
            double xz = axisX * axisZ;
            double yz = axisY * axisZ;

            result.m11 = xx + (cos * (1.0d - xx));
            result.m12 = xy - (cos * xy) + (sin * axisZ);
            result.m13 = xz - (cos * xz) - (sin * axisY);
            result.m14 = 0.0d;
            result.m21 = xy - (cos * xy) - (sin * axisZ);
            result.m22 = yy + (cos * (1.0d - yy));
            result.m23 = yz - (cos * yz) + (sin * axisX);
            result.m24 = 0.0d;
            result.m31 = xz - (cos * xz) + (sin * axisY);
            result.m32 = yz - (cos * yz) - (sin * axisX);
            result.m33 = zz + (cos * (1.0d - zz));
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
        }

        /// <summary>
        /// Build a rotation matrix from the specified axis/angle rotation.
        /// </summary>
        /// <param name="axis">The axis to rotate about.</param>
        /// <param name="angle">Angle in radians to rotate counter-clockwise (looking in the direction of the given axis).</param>
        /// <returns>A matrix instance.</returns>
        public static Matrix44D CreateFromAxisAngle(Vec3DD axis, double angle)
        {
            Matrix44D result;
            //a: angle
            //x, y, z: unit vector for axis.
            //
            //Rotation matrix M can compute by using below equation.
            //
            //        T               T
            //  M = uu + (cos a)( I-uu ) + (sin a)S
            //
            //Where:
            //
            //  u = ( x, y, z )
            //
            //      [  0 -z  y ]
            //  S = [  z  0 -x ]
            //      [ -y  x  0 ]
            //
            //      [ 1 0 0 ]
            //  I = [ 0 1 0 ]
            //      [ 0 0 1 ]
            //
            //Source: http://www.gamedev.net/reference/articles/article1199.asp

            double axisX = axis.x, axisY = axis.y, axisZ = axis.z;
            // This is the same construction as the ref overload; axis must likewise be unit
            // length.
            double cos = System.Math.Cos(angle);
            double sin = System.Math.Sin(angle);
            double xx = axisX * axisX;
            double yy = axisY * axisY;
            double zz = axisZ * axisZ;
            double xy = axisX * axisY;
            double xz = axisX * axisZ;
            double yz = axisY * axisZ;
            result.m11 = xx + (cos * (1.0d - xx));
            result.m12 = xy - (cos * xy) + (sin * axisZ);
            result.m13 = xz - (cos * xz) - (sin * axisY);
            result.m14 = 0;
            result.m21 = xy - (cos * xy) - (sin * axisZ);
            result.m22 = yy + (cos * (1.0d - yy));
            result.m23 = yz - (cos * yz) + (sin * axisX);
            result.m24 = 0.0d;
            result.m31 = xz - (cos * xz) + (sin * axisY);
            result.m32 = yz - (cos * yz) - (sin * axisX);
            result.m33 = zz + (cos * (1.0d - zz));
            result.m34 = 0.0d;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
            result.m44 = 1.0d;
            return result;
        }

        #endregion
        #region Transform

        /// <summary>
        /// Transforms a matrix by a <see cref="Quaternion"/> rotation.
        /// </summary>
        /// <param name="value">The value to transform.</param>
        /// <param name="rotation">The rotation to use.</param>
        /// <param name="result">An existing matrix to store the result.</param>
        public static void Transform(ref Matrix44D value, ref QuaternionD rotation, out Matrix44D result)
        {
            // Compute rotation matrix.
            double x2 = rotation.x + rotation.x;
            // x2, y2 and z2 are the doubled components. With them, q11 to q33 below form the
            // rotation matrix of a unit quaternion. A non-unit quaternion also scales.
            double y2 = rotation.y + rotation.y;
            double z2 = rotation.z + rotation.z;
            double wx2 = rotation.w * x2;
            double wy2 = rotation.w * y2;
            double wz2 = rotation.w * z2;
            double xx2 = rotation.x * x2;
            double xy2 = rotation.x * y2;
            double xz2 = rotation.x * z2;
            double yy2 = rotation.y * y2;
            double yz2 = rotation.y * z2;
            double zz2 = rotation.z * z2;

            // q is the transpose of CreateFromQuaternion's matrix: q12 is xy2 - wz2, where that
            // method has 2(xy + zw) in m12.
            double q11 = 1.0d - yy2 - zz2;
            double q12 = xy2 - wz2;
            double q13 = xz2 + wy2;
            double q21 = xy2 + wz2;
            double q22 = 1.0d - xx2 - zz2;
            double q23 = yz2 - wx2;
            double q31 = xz2 - wy2;
            double q32 = yz2 + wx2;
            double q33 = 1.0d - xx2 - yy2;

            // Each r dots a row of value with a row of q, which is value times the transpose of q.
            // The upper three columns are therefore value * CreateFromQuaternion(rotation),
            // applying the rotation after value. The translation row is rotated as well.
            double r11 = (value.m11 * q11) + (value.m12 * q12) + (value.m13 * q13);
            double r12 = (value.m11 * q21) + (value.m12 * q22) + (value.m13 * q23);
            double r13 = (value.m11 * q31) + (value.m12 * q32) + (value.m13 * q33);

            double r21 = (value.m21 * q11) + (value.m22 * q12) + (value.m23 * q13);
            double r22 = (value.m21 * q21) + (value.m22 * q22) + (value.m23 * q23);
            double r23 = (value.m21 * q31) + (value.m22 * q32) + (value.m23 * q33);

            double r31 = (value.m31 * q11) + (value.m32 * q12) + (value.m33 * q13);
            double r32 = (value.m31 * q21) + (value.m32 * q22) + (value.m33 * q23);
            double r33 = (value.m31 * q31) + (value.m32 * q32) + (value.m33 * q33);

            double r41 = (value.m41 * q11) + (value.m42 * q12) + (value.m43 * q13);
            double r42 = (value.m41 * q21) + (value.m42 * q22) + (value.m43 * q23);
            double r43 = (value.m41 * q31) + (value.m42 * q32) + (value.m43 * q33);

            // Column 4 is copied unchanged because the rotation's fourth row and column are (0, 0,
            // 0, 1). All r values are already in locals, so result may be the same variable as
            // value.
            result.m11 = r11;
            result.m12 = r12;
            result.m13 = r13;
            result.m14 = value.m14;
            result.m21 = r21;
            result.m22 = r22;
            result.m23 = r23;
            result.m24 = value.m24;
            result.m31 = r31;
            result.m32 = r32;
            result.m33 = r33;
            result.m34 = value.m34;
            result.m41 = r41;
            result.m42 = r42;
            result.m43 = r43;
            result.m44 = value.m44;
        }

        /// <summary>
        /// Transforms a matrix by a <see cref="Quaternion"/> rotation.
        /// </summary>
        /// <param name="value">The value to transform.</param>
        /// <param name="rotation">The rotation to use.</param>
        /// <returns>The transformed matrix.</returns>
        public static Matrix44D Transform(Matrix44D value, QuaternionD rotation)
        {
            /* Compute rotation matrix. */
            double x2 = rotation.x + rotation.x;
            // This does the same computation as the ref overload. value is a copy here, so
            // aliasing does not arise.
            double y2 = rotation.y + rotation.y;
            double z2 = rotation.z + rotation.z;

            double wx2 = rotation.w * x2;
            double wy2 = rotation.w * y2;
            double wz2 = rotation.w * z2;
            double xx2 = rotation.x * x2;
            double xy2 = rotation.x * y2;
            double xz2 = rotation.x * z2;
            double yy2 = rotation.y * y2;
            double yz2 = rotation.y * z2;
            double zz2 = rotation.z * z2;

            double q11 = 1.0d - yy2 - zz2;
            double q12 = xy2 - wz2;
            double q13 = xz2 + wy2;
            double q21 = xy2 + wz2;
            double q22 = 1.0d - xx2 - zz2;
            double q23 = yz2 - wx2;
            double q31 = xz2 - wy2;
            double q32 = yz2 + wx2;
            double q33 = 1.0d - xx2 - yy2;

            double r11 = (value.m11 * q11) + (value.m12 * q12) + (value.m13 * q13);
            double r12 = (value.m11 * q21) + (value.m12 * q22) + (value.m13 * q23);
            double r13 = (value.m11 * q31) + (value.m12 * q32) + (value.m13 * q33);

            double r21 = (value.m21 * q11) + (value.m22 * q12) + (value.m23 * q13);
            double r22 = (value.m21 * q21) + (value.m22 * q22) + (value.m23 * q23);
            double r23 = (value.m21 * q31) + (value.m22 * q32) + (value.m23 * q33);

            double r31 = (value.m31 * q11) + (value.m32 * q12) + (value.m33 * q13);
            double r32 = (value.m31 * q21) + (value.m32 * q22) + (value.m33 * q23);
            double r33 = (value.m31 * q31) + (value.m32 * q32) + (value.m33 * q33);

            double r41 = (value.m41 * q11) + (value.m42 * q12) + (value.m43 * q13);
            double r42 = (value.m41 * q21) + (value.m42 * q22) + (value.m43 * q23);
            double r43 = (value.m41 * q31) + (value.m42 * q32) + (value.m43 * q33);

            Matrix44D result;
            result.m11 = r11;
            result.m12 = r12;
            result.m13 = r13;
            result.m14 = value.m14;
            result.m21 = r21;
            result.m22 = r22;
            result.m23 = r23;
            result.m24 = value.m24;
            result.m31 = r31;
            result.m32 = r32;
            result.m33 = r33;
            result.m34 = value.m34;
            result.m41 = r41;
            result.m42 = r42;
            result.m43 = r43;
            result.m44 = value.m44;
            return result;
        }
        #endregion

        #region Vec3d Transform(Vector4d v, Matrix44D mat)

        /// <summary>
        /// Transforms a Vector3d by the given Matrix44D
        /// </summary>
        /// <param name="matrix">The desired transformation</param>
        /// <param name="position">The vector to transform</param>
        /// <param name="result">The transformed vector</param>
        /// A position transform will apply translation factors
        /// whereas a normal transform will ignore them. 
        public static void Transform(ref Matrix44D matrix, ref Vec3DD position, out Vec3DD result)
		{
			// position is treated as (x, y, z, 1), so the translation applies. vx to vz are
			// locals, so result may be the same variable as position.
			double vx = position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41;
			double vy = position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42;
			double vz = position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43;

			result.x = vx;
			result.y = vy;
			result.z = vz;
		}

		/// <summary>
		/// Transform a Vector3d by the given Matrix44D
		/// </summary>
		/// <param name="vec">The vector to transform</param>
		/// <param name="mat">The desired transformation</param>
		/// <returns>The transformed vector</returns>
		/// A position transform will apply translation factors
		/// whereas a normal transform will ignore them. 
		public static Vec3DD Transform(Matrix44D matrix, Vec3DD position)
        {
			double vx = position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41;
			double vy = position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42;
			double vz = position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43;

			Vec3DD result;
			result.x = vx;
			result.y = vy;
			result.z = vz;

			return result;
		}

        /// <summary>
        /// Transform a Normal by the given Matrix
        /// </summary>
        /// <param name="normal">The normal to transform</param>
        /// <param name="mat">The desired transformation</param>
        /// <param name="result">The transformed normal</param>
        /// A normal transform will ignore translation factors
        /// whereas a position transform will utilize them. 
		public static void TransformNormal(ref Matrix44D matrix, ref Vec3DD normal, out Vec3DD result)
		{
            // Only the upper 3x3 is used, so translation is ignored and the length is not
            // restored. The result stays perpendicular to surfaces only under rotation and uniform
            // scale; for other matrices the inverse transpose is the usual input. Locals allow
            // result to alias normal.
            double x = normal.x * matrix.m11 + normal.y * matrix.m21 + normal.z * matrix.m31;
            double y = normal.x * matrix.m12 + normal.y * matrix.m22 + normal.z * matrix.m32;
            double z = normal.x * matrix.m13 + normal.y * matrix.m23 + normal.z * matrix.m33;

            result.x = x;
            result.y = y;
            result.z = z;
		}

        /// <summary>
        /// Transform a Normal by the given Matrix
        /// </summary>
        /// <param name="normal">The normal to transform</param>
        /// <param name="mat">The desired transformation</param>
        /// <returns>The transformed normal</returns>
        /// A normal transform will ignore translation factors
        /// whereas a position transform will utilize them. 
        public static Vec3DD TransformNormal(Matrix44D matrix, Vec3DD normal)
		{
            // This uses the same 3x3-only product as the ref overload.
            double x = normal.x * matrix.m11 + normal.y * matrix.m21 + normal.z * matrix.m31;
            double y = normal.x * matrix.m12 + normal.y * matrix.m22 + normal.z * matrix.m32;
            double z = normal.x * matrix.m13 + normal.y * matrix.m23 + normal.z * matrix.m33;

            Vec3DD res;
            res.x = x;
            res.y = y;
            res.z = z;
            return res;
		}

        /// <summary>
        /// Transforms a Vec3d by the given Matrix44D
        /// </summary>
        /// <param name="matrix">The desired transformation</param>
        /// <param name="position">The vector to transform</param>
        /// <param name="result">The transformed vector</param>
        /// A position transform will apply translation factors
        /// whereas a normal transform will ignore them. 
        public static void Transform(ref Matrix44D matrix, ref Vec3DF position, out Vec3DF result)
        {
            // The float input is summed in double and narrowed once at the end. Locals allow
            // result to alias position.
            double vx = position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41;
            double vy = position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42;
            double vz = position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43;

            result.x = (float)vx;
            result.y = (float)vy;
            result.z = (float)vz;
        }

        /// <summary>
        /// Transform a Vec3d by the given Matrix44D
        /// </summary>
        /// <param name="vec">The vector to transform</param>
        /// <param name="mat">The desired transformation</param>
        /// <returns>The transformed vector</returns>
        /// A position transform will apply translation factors
        /// whereas a normal transform will ignore them. 
        public static Vec3DF Transform(Matrix44D matrix, Vec3DF position)
        {
            double vx = position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41;
            double vy = position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42;
            double vz = position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43;

            Vec3DF result;
            result.x = (float)vx;
            result.y = (float)vy;
            result.z = (float)vz;

            return result;
        }

        /// <summary>
        /// Transform a Normal by the given Matrix
        /// </summary>
        /// <param name="normal">The normal to transform</param>
        /// <param name="mat">The desired transformation</param>
        /// <param name="result">The transformed normal</param>
        /// A normal transform will ignore translation factors
        /// whereas a position transform will utilize them. 
        public static void TransformNormal(ref Matrix44D matrix, ref Vec3DF normal, out Vec3DF result)
        {
            // This is the 3x3-only product in double, narrowed to float once per component.
            double x = normal.x * matrix.m11 + normal.y * matrix.m21 + normal.z * matrix.m31;
            double y = normal.x * matrix.m12 + normal.y * matrix.m22 + normal.z * matrix.m32;
            double z = normal.x * matrix.m13 + normal.y * matrix.m23 + normal.z * matrix.m33;

            result.x = (float)x;
            result.y = (float)y;
            result.z = (float)z;
        }

        /// <summary>
        /// Transform a Normal by the given Matrix
        /// </summary>
        /// <param name="normal">The normal to transform</param>
        /// <param name="mat">The desired transformation</param>
        /// <returns>The transformed normal</returns>
        /// A normal transform will ignore translation factors
        /// whereas a position transform will utilize them. 
        public static Vec3DF TransformNormal(Matrix44D matrix, Vec3DF normal)
        {
            // This is the same as the ref float overload: no translation and no renormalization.
            double x = normal.x * matrix.m11 + normal.y * matrix.m21 + normal.z * matrix.m31;
            double y = normal.x * matrix.m12 + normal.y * matrix.m22 + normal.z * matrix.m32;
            double z = normal.x * matrix.m13 + normal.y * matrix.m23 + normal.z * matrix.m33;

            Vec3DF res;
            res.x = (float)x;
            res.y = (float)y;
            res.z = (float)z;

            return res;
        }

        #endregion

        #region Vec3d Project(Vector4d v, Matrix44D mat)

        /// <summary>
        /// Transform a vector using the specified projection matrix.
        /// </summary>
        /// <param name="matrix">The matrix to use.</param>
        /// <param name="v">The vector to transform.</param>
        /// <param name="result">Returns the transformed vector.</param>
        /// <remarks>The vector that is passed in as v represents a vector in three-dimensional space. In order to complete the transformation, the input, v, is inputted as a four-dimensional vector with the W coordinate set to 1.0. This is because the transformation matrix is a 4x4 matrix. 
        /// </remarks>
		public static void Project(ref Matrix44D matrix, ref Vec3DD v, out Vec3DD result)
		{
			// This is the full homogeneous transform: (x, y, z, 1) times the matrix, then each
			// component divided by w. Example with CreatePerspectiveFOV(pi/2, 1, 1, 101): (1, 0,
			// 2) gives x = 1, z = 1.01 and w = 2, so (0.5, 0, 0.505).
			double vx = (((v.x * matrix.m11) + (v.y * matrix.m21)) + (v.z * matrix.m31)) + matrix.m41;
			double vy = (((v.x * matrix.m12) + (v.y * matrix.m22)) + (v.z * matrix.m32)) + matrix.m42;
			double vz = (((v.x * matrix.m13) + (v.y * matrix.m23)) + (v.z * matrix.m33)) + matrix.m43;
			// w = 0, such as a point at depth 0 under a perspective matrix, gives infinite or NaN
			// components.
			double vw = 1.0d / ((((v.x * matrix.m14) + (v.y * matrix.m24)) + (v.z * matrix.m34)) + matrix.m44);

			result = new Vec3DD(vx * vw, vy * vw, vz * vw);
		}

		/// <summary>
		/// Transform a vector using the specified projection matrix.
		/// </summary>
		/// <param name="matrix">The matrix to use.</param>
		/// <param name="v">The vector to transform.</param>
		/// <returns>Returns the transformed vector.</returns>
		/// <remarks>The vector that is passed in as v represents a vector in three-dimensional space. In order to complete the transformation, the input, v, is inputted as a four-dimensional vector with the W coordinate set to 1.0. This is because the transformation matrix is a 4x4 matrix. 
		/// </remarks>
		public static Vec3DD Project(Matrix44D matrix, Vec3DD v)
        {
            // This computes the same result as the ref overload. w is computed first but used only
            // after the other three.
            double vw = (((v.x * matrix.m14) + (v.y * matrix.m24)) + (v.z * matrix.m34)) + matrix.m44;
            double vx = (((v.x * matrix.m11) + (v.y * matrix.m21)) + (v.z * matrix.m31)) + matrix.m41;
            double vy = (((v.x * matrix.m12) + (v.y * matrix.m22)) + (v.z * matrix.m32)) + matrix.m42;
			double vz = (((v.x * matrix.m13) + (v.y * matrix.m23)) + (v.z * matrix.m33)) + matrix.m43;

			vw = 1.0d / vw;

			return new Vec3DD(vx*vw, vy * vw, vz * vw);
		}

		#endregion

		#region CreateBillboard

		/// <summary>
		/// Creates a spherical billboard that rotates around a specified object position.
		/// </summary>
		/// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
		/// <param name="cameraPosition">The position of the camera.</param>
		/// <param name="cameraUpVector">The up vector of the camera.</param>
		/// <param name="cameraForwardVector">The forward vector of the camera.</param>
		/// <param name="result">When the method completes, contains the created billboard matrix.</param>
		public static void CreateBillboard(ref Vec3DD objectPosition, ref Vec3DD cameraPosition, 
			ref Vec3DD cameraUpVector, Vec3DD? cameraForwardVector, out Matrix44D result)
		{
			// z runs from the camera to the object. Its squared length is tested first, so the
			// square root is taken only when it is needed.
			Vec3DD.Subtract(ref objectPosition, ref cameraPosition, out var z);

			double lengthSquared = z.LengthSquared;
			// Below 0.0001 squared, that is a distance under 0.01, the direction is too short to
			// normalize reliably. The negated camera forward vector is used instead, or
			// Vec3DD.Forward when none is given.
			if (lengthSquared < 0.0001)
				z = cameraForwardVector != null ? -cameraForwardVector.Value : Vec3DD.Forward;
			else
				Vec3DD.Multiply(ref z, 1.0d / System.Math.Sqrt(lengthSquared), out z);

			// cameraUpVector must not be parallel to z, or x has zero length.
			Vec3DD.Cross(ref cameraUpVector, ref z, out var x);
			x.SelfNormalize();

			// z and x are unit length and perpendicular, so their cross product is already unit
			// length and is not normalized.
			Vec3DD.Cross(ref z, ref x, out var y);
			result.m11 = x.x;
			result.m12 = x.y;
			result.m13 = x.z;
			result.m14 = 0.0d;
			result.m21 = y.x;
			result.m22 = y.y;
			result.m23 = y.z;
			result.m24 = 0.0d;
			result.m31 = z.x;
			result.m32 = z.y;
			result.m33 = z.z;
			result.m34 = 0.0d;
			// The object position becomes the translation, so the billboard turns in place about
			// it.
			result.m41 = objectPosition.x;
			result.m42 = objectPosition.y;
			result.m43 = objectPosition.z;
			result.m44 = 1.0d;
		}

		/// <summary>
		/// Creates a spherical billboard that rotates around a specified object position.
		/// </summary>
		/// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
		/// <param name="cameraPosition">The position of the camera.</param>
		/// <param name="cameraUpVector">The up vector of the camera.</param>
		/// <param name="cameraForwardVector">The forward vector of the camera.</param>
		/// <returns>The created billboard matrix.</returns>
		public static Matrix44D CreateBillboard(Vec3DD objectPosition, Vec3DD cameraPosition, 
			Vec3DD cameraUpVector, Vec3DD? cameraForwardVector)
		{
			Matrix44D result;
			CreateBillboard(ref objectPosition, ref cameraPosition, ref cameraUpVector, cameraForwardVector, out result);
			return result;
		}

		#endregion
		#region CreateConstrainedBillboard

		/// <summary>
		/// Creates a cylindrical billboard that rotates around a specified axis.
		/// </summary>
		/// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
		/// <param name="cameraPosition">The position of the camera.</param>
		/// <param name="rotateAxis">The axis to rotate the billboard around.</param>
		/// <param name="cameraForwardVector">The forward vector of the camera.</param>
		/// <param name="objectForwardVector">The forward vector of the object.</param>
		/// <param name="result">When the method completes, contains the created billboard matrix.</param>
		public static void CreateConstrainedBillboard(ref Vec3DD objectPosition, ref Vec3DD cameraPosition, ref Vec3DD rotateAxis, Vec3DD? cameraForwardVector, Vec3DD? objectForwardVector, out Matrix44D result)
		{
			// This is the same near-zero guard as CreateBillboard. The float literal 0.0001f is
			// widened to double before the comparison.
			Vec3DD.Subtract(ref objectPosition, ref cameraPosition, out var difference);

			double lengthSquared = difference.LengthSquared;
			if (lengthSquared < 0.0001f)
				difference = cameraForwardVector != null ? -cameraForwardVector.Value : Vec3DD.Forward;
			else
				Vec3DD.Multiply(ref difference, 1.0f / System.Math.Sqrt(lengthSquared), out difference);

			Vec3DD y;
			Vec3DD o;

			// If the direction to the camera is nearly parallel to the rotation axis,
			// use a different face normal.
			if (System.Math.Abs(Vec3DD.Dot(ref rotateAxis, ref difference)) > 0.9982547)
			{
				// With the camera almost along the axis, the camera direction cannot give a face
				// direction. objectForwardVector is used, unless it too lies almost along the
				// axis.
				if (objectForwardVector != null)
				{
					o = objectForwardVector.Value;
					// The fallback is Vec3DD.Forward, or Vec3DD.Right when the axis itself is
					// almost along Forward. Either way the cross product below gets a vector that
					// is not parallel to the axis.
					if (System.Math.Abs(Vec3DD.Dot(ref rotateAxis, ref o)) > 0.9982547)
						o = (System.Math.Abs(rotateAxis.x * Vec3DD.Forward.x + rotateAxis.y * Vec3DD.Forward.y + rotateAxis.z * Vec3DD.Forward.z) > 0.9982547) ? Vec3DD.Right : Vec3DD.Forward;
				}
				else
				{
					o = (System.Math.Abs(rotateAxis.x * Vec3DD.Forward.x + rotateAxis.y * Vec3DD.Forward.y + rotateAxis.z * Vec3DD.Forward.z) > 0.9982547) ? Vec3DD.Right : Vec3DD.Forward;
				}
				// y is perpendicular to the axis, and o is then rebuilt perpendicular to both.
				// Rows y, rotateAxis and o form a basis when rotateAxis is unit length.
				Vec3DD.Cross(ref rotateAxis, ref o, out y);
				y.SelfNormalize();
				Vec3DD.Cross(ref y, ref rotateAxis, out o);
				o.SelfNormalize();
			}
			else
			{
				// In the normal case y is perpendicular to both the axis and the camera direction.
				// o = y × axis is the camera direction projected into the plane perpendicular to
				// the axis, then normalized.
				Vec3DD.Cross(ref rotateAxis, ref difference, out y);
				y.SelfNormalize();
				Vec3DD.Cross(ref y, ref rotateAxis, out o);
				o.SelfNormalize();
			}

			// rotateAxis goes in unchanged as the second row. A non-unit axis therefore scales
			// local y.
			result = new Matrix44D
			{
				m11 = y.x,
				m12 = y.y,
				m13 = y.z,
				m14 = 0,

				m21 = rotateAxis.x,
				m22 = rotateAxis.y,
				m23 = rotateAxis.z,
				m24 = 0,

				m31 = o.x,
				m32 = o.y,
				m33 = o.z,
				m34 = 0,

				m41 = objectPosition.x,
				m42 = objectPosition.y,
				m43 = objectPosition.z,
				m44 = 1
			};
		}

		/// <summary>
		/// Creates a cylindrical billboard that rotates around a specified axis.
		/// </summary>
		/// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
		/// <param name="cameraPosition">The position of the camera.</param>
		/// <param name="rotateAxis">The axis to rotate the billboard around.</param>
		/// <param name="cameraForwardVector">The forward vector of the camera.</param>
		/// <param name="objectForwardVector">The forward vector of the object.</param>
		/// <returns>The created billboard matrix.</returns>
		public static Matrix44D CreateConstrainedBillboard(Vec3DD objectPosition, Vec3DD cameraPosition, Vec3DD rotateAxis, Vec3DD? cameraForwardVector, Vec3DD? objectForwardVector)
		{
			Vec3DD.Subtract(ref objectPosition, ref cameraPosition, out var difference);

			double lengthSquared = difference.LengthSquared;
			// This follows the same steps as the ref overload: guard the zero distance, pick a
			// face direction, then build the rows.
			if (lengthSquared < 0.0001)
				difference = cameraForwardVector != null ? -cameraForwardVector.Value : Vec3DD.Forward;
			else
				Vec3DD.Multiply(ref difference, 1.0f / System.Math.Sqrt(lengthSquared), out difference);

			Vec3DD y;
			Vec3DD o;

			// If the direction to the camera is nearly parallel to the rotation axis,
			// use a different face normal.
			if (System.Math.Abs(Vec3DD.Dot(ref rotateAxis, ref difference)) > 0.9982547)
			{
				// This is the same nearly-parallel handling as the ref overload, including the
				// Forward/Right fallback.
				if (objectForwardVector != null)
				{
					o = objectForwardVector.Value;
					if (System.Math.Abs(Vec3DD.Dot(ref rotateAxis, ref o)) > 0.9982547)
						o = (System.Math.Abs(rotateAxis.x * Vec3DD.Forward.x + rotateAxis.y * Vec3DD.Forward.y + rotateAxis.z * Vec3DD.Forward.z) > 0.9982547) ? Vec3DD.Right : Vec3DD.Forward;
				}
				else
				{
					o = (System.Math.Abs(rotateAxis.x * Vec3DD.Forward.x + rotateAxis.y * Vec3DD.Forward.y + rotateAxis.z * Vec3DD.Forward.z) > 0.9982547) ? Vec3DD.Right : Vec3DD.Forward;
				}
				Vec3DD.Cross(ref rotateAxis, ref o, out y);
				y.SelfNormalize();
				Vec3DD.Cross(ref y, ref rotateAxis, out o);
				o.SelfNormalize();
			}
			else
			{
				// This is the normal case: the face direction is the camera direction projected
				// perpendicular to the axis.
				Vec3DD.Cross(ref rotateAxis, ref difference, out y);
				y.SelfNormalize();
				Vec3DD.Cross(ref y, ref rotateAxis, out o);
				o.SelfNormalize();
			}

			// The rows are y, the unchanged rotateAxis and o, with the object position as
			// translation.
			return new Matrix44D
			{
				m11 = y.x,
				m12 = y.y,
				m13 = y.z,
				m14 = 0,

				m21 = rotateAxis.x,
				m22 = rotateAxis.y,
				m23 = rotateAxis.z,
				m24 = 0,

				m31 = o.x,
				m32 = o.y,
				m33 = o.z,
				m34 = 0,

				m41 = objectPosition.x,
				m42 = objectPosition.y,
				m43 = objectPosition.z,
				m44 = 1
			};
		}

		#endregion

		#region Invert

		/// <summary>
		/// Calculate the inverse of the given matrix.
		/// </summary>
		/// <param name="matrix">The matrix to invert.</param>
		/// <param name="result">The inverse of the given matrix.</param>
		public static void Invert(ref Matrix44D matrix, out Matrix44D result)
        {
            // Use Laplace expansion theorem to calculate the inverse of a 4x4 matrix
            // 
            // 1. Calculate the 2x2 determinants needed the 4x4 determinant based on the 2x2 determinants 3. and 6. each 2x2 determinant
            // is based on the 3x3 determinants 9. and 12. Finally the 3x3 determinant are based on the minors of a 2x2 determinant.

            // 2. Create the adjugate matrix, which satisfies: A * adj(A) = det(A) * I

            // 3. Divide adjugate matrix with the determinant to find the inverse

            double d3344_4334 = matrix.m33 * matrix.m44 - matrix.m34 * matrix.m43;
            // These six 2x2 minors of rows 3 and 4 are shared by the first-row cofactors and by
            // the second column of the inverse. They are computed once and reused.
            double d3244_4234 = matrix.m32 * matrix.m44 - matrix.m34 * matrix.m42;
            double d3243_4233 = matrix.m32 * matrix.m43 - matrix.m33 * matrix.m42;
            double d3144_4134 = matrix.m31 * matrix.m44 - matrix.m34 * matrix.m41;
            double d3143_4133 = matrix.m31 * matrix.m43 - matrix.m33 * matrix.m41;
            double d3142_4132 = matrix.m31 * matrix.m42 - matrix.m32 * matrix.m41;                        
            
            // det11 to det14 are the cofactors of the first row. Expanding along that row gives
            // the determinant, and each cofactor divided by it gives the first column of the
            // inverse (m11, m21, m31, m41).
            double det11 = matrix.m22 * d3344_4334 - matrix.m23 * d3244_4234 + matrix.m24 * d3243_4233;
            double det12 = -(matrix.m21 * d3344_4334 - matrix.m23 * d3144_4134 + matrix.m24 * d3143_4133);
            double det13 = matrix.m21 * d3244_4234 - matrix.m22 * d3144_4134 + matrix.m24 * d3142_4132;
            double det14 = -(matrix.m21 * d3243_4233 - matrix.m22 * d3143_4133 + matrix.m23 * d3142_4132);
            
            // There is no singularity test. A determinant of zero makes det infinite, so the
            // entries come out infinite or NaN. Determinant() gives the same value for testing
            // beforehand. Example: CreateScale(2) has determinant 8 and det11 = 4, so m11 of the
            // inverse is 0.5.
            var det = 1 / (matrix.m11 * det11
                            + matrix.m12 * det12
                            + matrix.m13 * det13
                            + matrix.m14 * det14);


            // result must be a different variable from matrix. From here on result is written
            // while the later rows still read matrix.m11 to matrix.m14. An aliased call would mix
            // the new inverse into the cofactors still being computed.
            result.m11 = det11 * det;
            result.m21 = det12 * det;
            result.m31 = det13 * det;
            result.m41 = det14 * det;

            result.m12 = -(matrix.m12 * d3344_4334 - matrix.m13 * d3244_4234 + matrix.m14 * d3243_4233) * det;
            result.m22 = (matrix.m11 * d3344_4334 - matrix.m13 * d3144_4134 + matrix.m14 * d3143_4133) * det;
            result.m32 = -(matrix.m11 * d3244_4234 - matrix.m12 * d3144_4134 + matrix.m14 * d3142_4132) * det;
            result.m42 = (matrix.m11 * d3243_4233 - matrix.m12 * d3143_4133 + matrix.m13 * d3142_4132) * det;

            // These are the minors of rows 2 and 4, used for m13 to m43 of the inverse.
            double d2334_4324 = matrix.m23 * matrix.m44 - matrix.m24 * matrix.m43;
            double d2234_4224 = matrix.m22 * matrix.m44 - matrix.m24 * matrix.m42;
            double d2233_4223 = matrix.m22 * matrix.m43 - matrix.m23 * matrix.m42;
            double d2134_4124 = matrix.m21 * matrix.m44 - matrix.m24 * matrix.m41;
            double d2133_4123 = matrix.m21 * matrix.m43 - matrix.m23 * matrix.m41;
            double d2132_4122 = matrix.m21 * matrix.m42 - matrix.m22 * matrix.m41;

            result.m13 = (matrix.m12 * d2334_4324 - matrix.m13 * d2234_4224 + matrix.m14 * d2233_4223) * det;
            result.m23 = -(matrix.m11 * d2334_4324 - matrix.m13 * d2134_4124 + matrix.m14 * d2133_4123) * det;
            result.m33 = (matrix.m11 * d2234_4224 - matrix.m12 * d2134_4124 + matrix.m14 * d2132_4122) * det;
            result.m43 = -(matrix.m11 * d2233_4223 - matrix.m12 * d2133_4123 + matrix.m13 * d2132_4122) * det;
            
            // These are the minors of rows 2 and 3, used for m14 to m44 of the inverse.
            double d2324_4223 = matrix.m23 * matrix.m34 - matrix.m24 * matrix.m33;
            double d2224_4222 = matrix.m22 * matrix.m34 - matrix.m24 * matrix.m32;
            double d2223_4222 = matrix.m22 * matrix.m33 - matrix.m23 * matrix.m32;
            double d2124_4121 = matrix.m21 * matrix.m34 - matrix.m24 * matrix.m31;
            double d2123_4121 = matrix.m21 * matrix.m33 - matrix.m23 * matrix.m31;
            double d2122_4121 = matrix.m21 * matrix.m32 - matrix.m22 * matrix.m31;

            result.m14 = -(matrix.m12 * d2324_4223 - matrix.m13 * d2224_4222 + matrix.m14 * d2223_4222) * det;
            result.m24 = (matrix.m11 * d2324_4223 - matrix.m13 * d2124_4121 + matrix.m14 * d2123_4121) * det;
            result.m34 = -(matrix.m11 * d2224_4222 - matrix.m12 * d2124_4121 + matrix.m14 * d2122_4121) * det;
            result.m44 = (matrix.m11 * d2223_4222 - matrix.m12 * d2123_4121 + matrix.m13 * d2122_4121) * det;
        }

        /// <summary>
        /// Calculate the inverse of this matrix.
        /// </summary>
        /// <returns>The inverse of this matrix.</returns>
        public Matrix44D Invert()
        {
            Matrix44D res;

			// Use Laplace expansion theorem to calculate the inverse of a 4x4 matrix
			// 
			// 1. Calculate the 2x2 determinants needed the 4x4 determinant based on the 2x2 determinants 3. and 6. each 2x2 determinant
			// is based on the 3x3 determinants 9. and 12. Finally the 3x3 determinant are based on the minors of a 2x2 determinant.

			// 2. Create the adjugate matrix, which satisfies: A * adj(A) = det(A) * I

			// 3. Divide adjugate matrix with the determinant to find the inverse

			double d3344_4334 = m33 * m44 - m34 * m43;
			// This is the same cofactor expansion as the static Invert. res is a separate local,
			// so the fields of this stay untouched while res fills in.
			double d3244_4234 = m32 * m44 - m34 * m42;
			double d3243_4233 = m32 * m43 - m33 * m42;
			double d3144_4134 = m31 * m44 - m34 * m41;
			double d3143_4133 = m31 * m43 - m33 * m41;
			double d3142_4132 = m31 * m42 - m32 * m41;

			double det11 = m22 * d3344_4334 - m23 * d3244_4234 + m24 * d3243_4233;
			double det12 = -(m21 * d3344_4334 - m23 * d3144_4134 + m24 * d3143_4133);
			double det13 = m21 * d3244_4234 - m22 * d3144_4134 + m24 * d3142_4132;
			double det14 = -(m21 * d3243_4233 - m22 * d3143_4133 + m23 * d3142_4132);

			// As in the static overload, a singular matrix gives an infinite det and infinite or
			// NaN entries, with no exception.
			var det = 1 / (m11 * det11
							+ m12 * det12
							+ m13 * det13
							+ m14 * det14);

			res.m11 = det11 * det;
            res.m21 = det12 * det;
            res.m31 = det13 * det;
            res.m41 = det14 * det;

            res.m12 = -(m12 * d3344_4334 - m13 * d3244_4234 + m14 * d3243_4233) * det;
            res.m22 = (m11 * d3344_4334 - m13 * d3144_4134 + m14 * d3143_4133) * det;
            res.m32 = -(m11 * d3244_4234 - m12 * d3144_4134 + m14 * d3142_4132) * det;
            res.m42 = (m11 * d3243_4233 - m12 * d3143_4133 + m13 * d3142_4132) * det;

            double d2334_4324 = m23 * m44 - m24 * m43;
            double d2234_4224 = m22 * m44 - m24 * m42;
            double d2233_4223 = m22 * m43 - m23 * m42;
            double d2134_4124 = m21 * m44 - m24 * m41;
            double d2133_4123 = m21 * m43 - m23 * m41;
            double d2132_4122 = m21 * m42 - m22 * m41;

            res.m13 = (m12 * d2334_4324 - m13 * d2234_4224 + m14 * d2233_4223) * det;
            res.m23 = -(m11 * d2334_4324 - m13 * d2134_4124 + m14 * d2133_4123) * det;
            res.m33 = (m11 * d2234_4224 - m12 * d2134_4124 + m14 * d2132_4122) * det;
            res.m43 = -(m11 * d2233_4223 - m12 * d2133_4123 + m13 * d2132_4122) * det;

            double d2324_4223 = m23 * m34 - m24 * m33;
            double d2224_4222 = m22 * m34 - m24 * m32;
            double d2223_4222 = m22 * m33 - m23 * m32;
            double d2124_4121 = m21 * m34 - m24 * m31;
            double d2123_4121 = m21 * m33 - m23 * m31;
            double d2122_4121 = m21 * m32 - m22 * m31;

            res.m14 = -(m12 * d2324_4223 - m13 * d2224_4222 + m14 * d2223_4222) * det;
            res.m24 = (m11 * d2324_4223 - m13 * d2124_4121 + m14 * d2123_4121) * det;
            res.m34 = -(m11 * d2224_4222 - m12 * d2124_4121 + m14 * d2122_4121) * det;
            res.m44 = (m11 * d2223_4222 - m12 * d2123_4121 + m13 * d2122_4121) * det;

            return res;
        }

        #endregion

        #region Determinant
        /// <summary>
        /// Returns the determinant of this instance.
        /// </summary>
        /// <returns></returns>
        public double Determinant()
        {
            double d3344_4334 = m33 * m44 - m34 * m43;
            double d3244_4234 = m32 * m44 - m34 * m42;
            double d3243_4233 = m32 * m43 - m33 * m42;
            double d3144_4134 = m31 * m44 - m34 * m41;
            double d3143_4133 = m31 * m43 - m33 * m41;
            double d3142_4132 = m31 * m42 - m32 * m41;

            double det11 = m22 * d3344_4334 - m23 * d3244_4234 + m24 * d3243_4233;
            double det12 = -(m21 * d3344_4334 - m23 * d3144_4134 + m24 * d3143_4133);
            double det13 = m21 * d3244_4234 - m22 * d3144_4134 + m24 * d3142_4132;
            double det14 = -(m21 * d3243_4233 - m22 * d3143_4133 + m23 * d3142_4132);

			// This is Laplace expansion along the first row with the same minors as Invert, so
			// Invert's det is 1 / Determinant(). Example: CreateScale(2, 3, 4) returns 24.
			return  (m11 * det11 + m12 * det12 + m13 * det13 + m14 * det14);
        }
        #endregion

        #region public void GetRotation(out Matrix44D result)
        /// <summary>
        /// Get the rotational component of the Matrix
        /// </summary>
        /// <param name="result">Receives the rotational component of the Matrix44D</param>
        public void GetRotation(out Matrix44D result)
        {
            // Only the translation row is cleared. Scale, the fourth column and m44 remain, so
            // this is a pure rotation only when the matrix carries no scale.
            result = this;
            result.m41 = 0.0d;
            result.m42 = 0.0d;
            result.m43 = 0.0d;
        }

        #endregion
        #region public void GetTranslation(out Matrix44D res)
        /// <summary>
        /// Get the translational component of the Matrix44D
        /// </summary>
        /// <param name="result">Receives the translational component of the Matrix44D</param>
        public void GetTranslation(out Matrix44D result)
        {
            // This is Identity plus the translation row; no other entries of this matrix are
            // copied.
            result = Identity;
            result.m41 = m41;
            result.m42 = m42;
            result.m43 = m43;
        }

        /// <summary>
        /// Get the translational component of the Matrix44D
        /// </summary>
        /// <param name="result">Receives the translational component of the Matrix44D</param>
        public void GetTranslation(out Vec3DD result)
        {
            result.x = m41;
            result.y = m42;
            result.z = m43;
        }

        #endregion
        #region public void GetScale(out Matrix44D res)

        /// <summary>
        /// Get the scale component of the Matrix44D
        /// </summary>
        /// <param name="result">Receives the scale component of the Matrix44D</param>
        public void GetScale(out Matrix44D result)
        {
			// Only the diagonal is copied. Once rotation is present the diagonal is not the scale:
			// CreateRotationZ(pi/2) has m11 = 0.
			result = Identity;
			result.m11 = m11;
            result.m22 = m22;
            result.m33 = m33;
        }

        /// <summary>
        /// Get the scale component of the Matrix44D
        /// </summary>
        /// <param name="result">Receives the scale component of the Matrix44D</param>
        public void GetScale(out Vec3DD result)
        {
            // As above, these are diagonal entries, which equal the scale factors only for
            // matrices without rotation.
            result.x = m11;
            result.y = m22;
            result.z = m33;
        }

        #endregion
        #region public static void CreateFrustum(double left, double right, double bottom, double top, double nearval, double farval, out Matrix44D res)

        /// <summary>Build a perspective projection matrix.</summary>
        /// <param name="left">Left clipping plane coordinate.</param>
        /// <param name="right">Right clipping plane coordinate.</param>
        /// <param name="bottom">Bottom clipping plane coordinate.</param>
        /// <param name="top">Top clipping plane coordinate.</param>
        /// <param name="nearval">Distance to the near clipping plane.</param>
        /// <param name="farval">Distance to the far clipping plane.</param>
        /// <param name="result">A projection matrix.</param>
        public static void CreateFrustum(double left, double right, double bottom, double top, double nearval, double farval, out Matrix44D result)
        {
            // x and y scale by the near distance over half the window size, while a and b offset a
            // window that is not centered. Example: left -1, right 1 and nearval 1 give x = 1 and
            // a = 0.
            double x = (2.0d * nearval) / (right - left);
            double y = (2.0d * nearval) / (top - bottom);
            double a = (right + left) / (right - left);
            double b = (top + bottom) / (top - bottom);
            // Example: nearval 1 and farval 3 give c = -2 and d = -3. Equal near and far values
            // divide by zero.
            double c = -(farval + nearval) / (farval - nearval);
            double d = -(2.0d * farval * nearval) / (farval - nearval);

            result.m11 = x;
            result.m12 = 0;
            result.m13 = 0;
            result.m14 = 0;

            result.m21 = 0;
            result.m22 = y;
            result.m23 = 0;
            result.m24 = 0;

            result.m31 = a;
            result.m32 = b;
            result.m33 = c;
            result.m34 = -1;

            result.m41 = 0;
            result.m42 = 0;
            result.m43 = d;
            result.m44 = 0;
        }

        /// <summary>Build a perspective projection matrix.</summary>
        /// <param name="left">Left clipping plane coordinate.</param>
        /// <param name="right">Right clipping plane coordinate.</param>
        /// <param name="bottom">Bottom clipping plane coordinate.</param>
        /// <param name="top">Top clipping plane coordinate.</param>
        /// <param name="nearval">Distance to the near clipping plane.</param>
        /// <param name="farval">Distance to the far clipping plane.</param>
        public static Matrix44D CreateFrustum(double left, double right, double bottom, double  top, double nearval, double farval)
        {
            // This uses the same values as the out overload. Example: bottom -2, top 2 and nearval
            // 1 give y = 0.5 and b = 0.
            double x = (2.0d * nearval) / (right - left);
            double y = (2.0d * nearval) / (top - bottom);
            double a = (right + left) / (right - left);
            double b = (top + bottom) / (top - bottom);
            double c = -(farval + nearval) / (farval - nearval);
            double d = -(2.0d * farval * nearval) / (farval - nearval);

            Matrix44D result;

            result.m11 = x;
            result.m12 = 0;
            result.m13 = 0;
            result.m14 = 0;

            result.m21 = 0;
            result.m22 = y;
            result.m23 = 0;
            result.m24 = 0;

            result.m31 = a;
            result.m32 = b;
            result.m33 = c;
            result.m34 = -1;

            result.m41 = 0;
            result.m42 = 0;
            result.m43 = d;
            result.m44 = 0;

            return result;
        }

        #endregion
        #region public static void Equals (Matrix44D mat)
        /// <summary>
        /// Indicates whether this instance is equal to the given object.
        /// </summary>
        /// <param name="obj">The object to check for equality.</param>
        /// <returns>True if the instances are equal; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // The unboxed copy is compared with the same 1e-07 tolerance as ==.
            if (obj is Matrix44D)
            {
                Matrix44D mat = (Matrix44D)obj;
                return Equals(ref mat);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Indicates whether the current matrix is equal to another matrix.
        /// </summary>
        /// <param name="mat">A matrix to compare with this matrix.</param>
        /// <returns>True if the current matrix is equal to the matrix parameter; otherwise, false.</returns>
        public bool Equals(ref Matrix44D mat)
        {
            // Each element may differ by up to 1e-07 absolute, so nearly equal matrices compare
            // equal. The relation is not transitive. Elements large enough that 1e-07 is below
            // their rounding step effectively need an exact match.
            if (System.Math.Abs(m11 - mat.m11) > 1e-07)
                return false;
            if (System.Math.Abs(m12 - mat.m12) > 1e-07)
                return false;
            if (System.Math.Abs(m13 - mat.m13) > 1e-07)
                return false;
            if (System.Math.Abs(m14 - mat.m14) > 1e-07)
                return false;
            if (System.Math.Abs(m21 - mat.m21) > 1e-07)
                return false;
            if (System.Math.Abs(m22 - mat.m22) > 1e-07)
                return false;
            if (System.Math.Abs(m23 - mat.m23) > 1e-07)
                return false;
            if (System.Math.Abs(m24 - mat.m24) > 1e-07)
                return false;
            if (System.Math.Abs(m31 - mat.m31) > 1e-07)
                return false;
            if (System.Math.Abs(m32 - mat.m32) > 1e-07)
                return false;
            if (System.Math.Abs(m33 - mat.m33) > 1e-07)
                return false;
            if (System.Math.Abs(m34 - mat.m34) > 1e-07)
                return false;
            if (System.Math.Abs(m41 - mat.m41) > 1e-07)
                return false;
            if (System.Math.Abs(m42 - mat.m42) > 1e-07)
                return false;
            if (System.Math.Abs(m43 - mat.m43) > 1e-07)
                return false;
            if (System.Math.Abs(m44 - mat.m44) > 1e-07)
                return false;
            return true;
        }

        /// <summary>
        /// Compares two instances for equality.
        /// </summary>
        /// <param name="mat1">The first instance.</param>
        /// <param name="mat2">The second instance.</param>
        /// <returns>True, if left equals right; false otherwise.</returns>
        public static bool operator ==(Matrix44D mat1, Matrix44D mat2)
        {
            // == and != both go through the tolerant Equals.
            return mat1.Equals(ref mat2);
        }

        /// <summary>
        /// Compares two instances for inequality.
        /// </summary>
        /// <param name="mat1">The first instance.</param>
        /// <param name="mat2">The second instance.</param>
        /// <returns>True, if left does not equal right; false otherwise.</returns>
        public static bool operator !=(Matrix44D mat1, Matrix44D mat2)
        {
            return !mat1.Equals(ref mat2);
        }

        #endregion

        #region public void ToAxisAngle(out Vec3d axis, out double angle)

        /// <summary>
        /// Constucts a rotation generating this matrix
        /// </summary>
        /// <param name="axis">
        /// The normalized axis of rotation generating this matrix.
        /// The unit y-axis if the axis is not significant, e.g. if the Matrix44D is identity.
        /// </param>
        /// <returns>
        /// The angle of rotation, in rad.
        /// The angle is measured counterclockwise when looking along the rotation axis
        /// toward the origin.
        /// </returns>
        /// <remarks>
        /// A rotation matrix performs a rotation about the normalized axis in <paramref name="axis"/> by
        /// the angle returned by this function.
        /// </remarks>
        public double ToAxisAngle(out Vec3DD axis)
        {
            // UnitY is the axis reported whenever no rotation axis is extracted.
            axis = Vec3DD.UnitY;
            int i, j, k;

            // Algorithm in Ken Shoemake's article in 1987 SIGGRAPH course notes
            // article "Quaternion Calculus and Fast Animation".

            // Compute one plus the trace of the matrix

            double fOnePlusTrace = (m11 + m22 + m33 - 1.0f) * 0.5f;
            // fOnePlusTrace holds (m11 + m22 + m33 - 1) / 2, which for a pure rotation is the
            // cosine of the angle. Within 1e-07 of 1 the matrix counts as no rotation, and 0 is
            // returned with axis left at UnitY. Example: identity gives (3 - 1) / 2 = 1;
            // CreateRotationZ(pi/2) gives (0 + 0 + 1 - 1) / 2 = 0.
            if (System.Math.Abs(fOnePlusTrace - 1.0f) <= 1e-07)
            {
                return 0.0f;
            }

            // i picks the largest diagonal element. For a rotation by a about unit u, m_ii = cos a
            // + (1 - cos a)u_i², so this is the axis component of largest magnitude. Building the
            // axis from it keeps the result well away from zero.
            i = 0;
            if (m22 > this[i,i])
                i = 1;
            if (m33 > this[i,i])
                i = 2;
            // j and k are the other two indices in cyclic order: (0,1,2), (1,2,0) or (2,0,1). The
            // sign of mid below depends on keeping this order.
            j = (i + 1) % 3;
            k = (j + 1) % 3;
            // 2(m_ii - cos a) = 2(1 - cos a)u_i² and m_ji + m_ij = 2(1 - cos a)u_i u_j. All three
            // components are therefore u scaled by 2(1 - cos a)u_i. Normalizing leaves u, with its
            // sign flipped if needed so that component i is positive.
            axis[i] = (2.0f) * (this[i,i] - fOnePlusTrace);
            axis[j] = this[j,i] + this[i,j];
            axis[k] = this[k,i] + this[i,k];
            axis.SelfNormalize();
            // tan(angle) = this.Y / ( this.UnitY * axis ) = -this.Z / ( this.UnitZ * axis )
            double mid = this[j,k] - this[k,j];
            // m_jk - m_kj equals 2 sin(a) times the original u_i, so the two atan2 arguments are
            // sin a and cos a, both scaled by the size of u_i. The result lies between -pi and pi.
            // When the axis was flipped, the angle flips with it and describes the same rotation.
            // At a half turn cos a = -1 and the result is pi.
            double angle = System.Math.Atan2((double)(0.5f) * mid, fOnePlusTrace * axis[i]);

            // If the axis came out with zero length, UnitY and 0 are returned, as for the
            // identity.
            if (axis.Length < 1e-7f)
            {
                // Singular, so set to identity, this isn't exactly correct
                // but approximates, anyway Matrix44D was contructed from
                // an exact rotation transformation at some point
                axis.x = 0;
                axis.y = 1;
                axis.z = 0;
                return 0;
            }
            else
                return angle;
        }


        #endregion

        #region public static void CreateFromQuaternion(ref QuaternionD q, out Matrix44D res)
        /// <summary>
        /// Create the rotation matrix for this Quaternion44.
        /// </summary>
        /// <param name="result">
        /// A matrix instance.
        /// </param>
        /// <remarks>
        /// References:
        /// <list type="bullet">
        /// <item>
        /// <description>http://content.gpwiki.org/index.php/OpenGL:Tutorials:Using_Quaternions_to_represent_rotation</description>
        /// </item>
        /// <item>
        /// <description>http://www.j3d.org/matrix_faq/matrfaq_letter.html#Q54</description>
        /// </item>
        /// </list>
        /// </remarks>
        public static void CreateFromQuaternion(ref QuaternionD quaternion, out Matrix44D result)
        {
            // This assumes a unit quaternion; otherwise the 3x3 part also scales. Example: (0, 0,
            // 0.7071, 0.7071), a quarter turn about z, gives m11 = 0, m12 = 1, m21 = -1 and m22 =
            // 0, matching CreateRotationZ(pi/2).
            double xx = quaternion.x * quaternion.x;
            double yy = quaternion.y * quaternion.y;
            double zz = quaternion.z * quaternion.z;
            double xy = quaternion.x * quaternion.y;
            double zw = quaternion.z * quaternion.w;
            double zx = quaternion.z * quaternion.x;
            double yw = quaternion.y * quaternion.w;
            double yz = quaternion.y * quaternion.z;
            double xw = quaternion.x * quaternion.w;
            // The float literals 1 and 2 are exact in double, so no precision is lost in these
            // expressions.
            result.m11 = 1.0f - (2.0f * (yy + zz));
            result.m12 = 2.0f * (xy + zw);
            result.m13 = 2.0f * (zx - yw);
            result.m14 = 0.0f;
            result.m21 = 2.0f * (xy - zw);
            result.m22 = 1.0f - (2.0f * (zz + xx));
            result.m23 = 2.0f * (yz + xw);
            result.m24 = 0.0f;
            result.m31 = 2.0f * (zx + yw);
            result.m32 = 2.0f * (yz - xw);
            result.m33 = 1.0f - (2.0f * (yy + xx));
            result.m34 = 0.0f;
            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }
        /// <summary>
        /// Create the rotation matrix for this Quaternion44.
        /// </summary>
        /// <returns>
        /// A matrix instance.
        /// </returns>
        /// <remarks>
        /// References:
        /// <list type="bullet">
        /// <item>
        /// <description>http://content.gpwiki.org/index.php/OpenGL:Tutorials:Using_Quaternions_to_represent_rotation</description>
        /// </item>
        /// <item>
        /// <description>http://www.j3d.org/matrix_faq/matrfaq_letter.html#Q54</description>
        /// </item>
        /// </list>
        /// </remarks>
        public static Matrix44D CreateFromQuaternion(QuaternionD quaternion)
        {
            // This performs the same construction as the ref overload, with the same unit-length
            // assumption.
            double xx = quaternion.x * quaternion.x;
            double yy = quaternion.y * quaternion.y;
            double zz = quaternion.z * quaternion.z;
            double xy = quaternion.x * quaternion.y;
            double zw = quaternion.z * quaternion.w;
            double zx = quaternion.z * quaternion.x;
            double yw = quaternion.y * quaternion.w;
            double yz = quaternion.y * quaternion.z;
            double xw = quaternion.x * quaternion.w;
            Matrix44D result;
            result.m11 = 1.0f - (2.0f * (yy + zz));
            result.m12 = 2.0f * (xy + zw);
            result.m13 = 2.0f * (zx - yw);
            result.m14 = 0.0f;
            result.m21 = 2.0f * (xy - zw);
            result.m22 = 1.0f - (2.0f * (zz + xx));
            result.m23 = 2.0f * (yz + xw);
            result.m24 = 0.0f;
            result.m31 = 2.0f * (zx + yw);
            result.m32 = 2.0f * (yz - xw);
            result.m33 = 1.0f - (2.0f * (yy + xx));
            result.m34 = 0.0f;
            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a new Matrix44D from the given yaw, pitch, and roll.
        /// </summary>
        /// <param name="yaw">The yaw in radians.</param>
        /// <param name="pitch">The pitch in radians.</param>
        /// <param name="roll">The roll in radians.</param>
        /// <param name="result">The resulting Matrix44D.</param>
        public static void CreateFromYawPitchRoll(double yaw, double pitch, double roll, out Matrix44D result)
        {
            QuaternionD quaternion;
            // The matrix is built through a quaternion, so the axis order and signs of yaw, pitch
            // and roll are those of QuaternionD.CreateFromYawPitchRoll.
            QuaternionD.CreateFromYawPitchRoll(yaw, pitch, roll, out quaternion);
            CreateFromQuaternion(ref quaternion, out result);
        }
        /// <summary>
        /// Creates a new Matrix44D from the given yaw, pitch, and roll.
        /// </summary>
        /// <param name="yaw">The yaw in radians.</param>
        /// <param name="pitch">The pitch in radians.</param>
        /// <param name="roll">The roll in radians.</param>
        public static Matrix44D CreateFromYawPitchRoll(double yaw, double pitch, double roll)
        {
            QuaternionD quaternion;
            QuaternionD.CreateFromYawPitchRoll(yaw, pitch, roll, out quaternion);
            Matrix44D result;
            CreateFromQuaternion(ref quaternion, out result);
            return result;
        }

        #endregion

        #region public override int GetHashCode()

        /// <summary>
        /// Returns the hashcode for this instance.
        /// </summary>
        /// <returns>A System.Int32 containing the hashcode for this instance.</returns>
        public override int GetHashCode()
        {
            // Equals uses a tolerance, so matrices that compare equal must share one hash code.
            return 0;
        }
		#endregion

		#endregion

		public IEnumerator<double> GetEnumerator()
		{
			// Values are yielded in the same row-major order as the flat index of this[row, col].
			// The struct is copied when the enumerator is created, so later changes to the matrix
			// are not seen.
			yield return m11;
			yield return m12;
			yield return m13;
			yield return m14;
			yield return m21;
			yield return m22;
			yield return m23;
			yield return m24;
			yield return m31;
			yield return m32;
			yield return m33;
			yield return m34;
			yield return m41;
			yield return m42;
			yield return m43;
			yield return m44;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The non-generic interface forwards to the typed enumerator, so each double is boxed
			// when read through it.
			return GetEnumerator();
		}
	}
}
