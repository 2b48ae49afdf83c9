using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTix
{
    /// <summary>
    /// Row-major 4x4 matrix for row vectors: a point is multiplied on the left (v * M), the
    /// translation sits in row 4 (m41, m42, m43), and products apply left to right. The struct is
    /// unsafe because this[row, col] reads the fields through a pointer. The perspective and
    /// orthographic builders map view z from near to far onto depth 0 to 1 for z growing forward,
    /// except CreateOrthographicOffCenter, whose depth expects negative view z.
    /// </summary>
    public unsafe struct Matrix44F : IEnumerable<float>
    {
        #region Public fields
        /// <summary>
        /// The entries of the first row.
        /// </summary>
        public float m11, m12, m13, m14;

        /// <summary>
        /// The entries of the second row.
        /// </summary>
        public float m21, m22, m23, m24;

        /// <summary>
        /// The entries of the third row.
        /// </summary>
        public float m31, m32, m33, m34;

        /// <summary>
        /// The entries of the fourth row.
        /// </summary>
        public float m41, m42, m43, m44;

        /// <summary>
        /// A single-precision 4x4 identity matrix.
        /// </summary>
        public static readonly Matrix44F Identity = new Matrix44F(
            1.0f, 0.0f, 0.0f, 0.0f,
            0.0f, 1.0f, 0.0f, 0.0f,
            0.0f, 0.0f, 1.0f, 0.0f,
            0.0f, 0.0f, 0.0f, 1.0f
            );

        #region Fields and Properties

        /// <summary>
        /// The position component of the matrix.
        /// </summary>
        public Vec3DF Position
        {
            get
            {
                // The translation lives in row 4 under the row-vector convention. The setter
                // changes only m41 to m43; the upper 3x3 and m44 keep their values.
                return new Vec3DF(m41, m42, m43);
            }
            set
            {
                m41 = value.x;
                m42 = value.y;
                m43 = value.z;
            }
        }

        /// <summary>
        /// The scale component of the matrix.
        /// </summary>
        public Vec3DF Scale
        {
            get
            {
                // Only the diagonal is read or written. On a matrix that also rotates, these
                // entries mix scale with cosines, and setting them overwrites part of the
                // rotation.
                return new Vec3DF(m11, m22, m33);
            }
            set
            {
                m11 = value.x;
                m22 = value.y;
                m33 = value.z;
            }
        }

        /// <summary>
        /// The <see cref="Vec3DF"/> corresponding to the first row of the matrix.
        /// </summary>
        public Vec3DF AxisX
        {
            get
            {
                // Row 1 is where local +X lands: (1, 0, 0) * M is this row plus the translation.
                // The setter leaves m14 unchanged.
                return new Vec3DF(m11, m12, m13);
            }
            set
            {
                m11 = value.x;
                m12 = value.y;
                m13 = value.z;
            }
        }

        /// <summary>
        /// The <see cref="Vec3DF"/> corresponding to the second row of the matrix.
        /// </summary>
        public Vec3DF AxisY
        {
            get
            {
                // Row 2 is where local +Y lands. The setter leaves m24 unchanged.
                return new Vec3DF(m21, m22, m23);
            }
            set
            {
                m21 = value.x;
                m22 = value.y;
                m23 = value.z;
            }
        }

        /// <summary>
        /// The <see cref="Vec3DF"/> corresponding to the third row of the matrix.
        /// </summary>
        public Vec3DF AxisZ
        {
            get
            {
                // Row 3 is where local +Z lands. The setter leaves m34 unchanged.
                return new Vec3DF(m31, m32, m33);
            }
            set
            {
                m31 = value.x;
                m32 = value.y;
                m33 = value.z;
            }
        }

        /// <summary>
        /// Returns one of the four rows of the matrix.
        /// </summary>
        /// <param name="index">The row to retrieve.</param>
        /// <returns>The row at the given index.</returns>
        public Vec4DF this[int index]
        {
            get
            {
                // Row index 0 to 3 in declaration order; any other index throws
                // IndexOutOfRangeException.
                switch(index)
                {
                    case 0: return new Vec4DF(m11, m12, m13, m14);
                    case 1: return new Vec4DF(m21, m22, m23, m24);
                    case 2: return new Vec4DF(m31, m32, m33, m34);
                    case 3: return new Vec4DF(m41, m42, m43, m44);
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        m11 = value.x;
                        m12 = value.y;
                        m13 = value.z;
                        m14 = value.w;
                        break;
                    case 1:
                        m21 = value.x;
                        m22 = value.y;
                        m23 = value.z;
                        m24 = value.w;
                        break;
                    case 2:
                        m31 = value.x;
                        m32 = value.y;
                        m33 = value.z;
                        m34 = value.w;
                        break;
                    case 3:
                        m41 = value.x;
                        m42 = value.y;
                        m43 = value.z;
                        m44 = value.w;
                        break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns an element of the matrix according to the specified indices.
        /// </summary>
        /// <value>The element at the given row and column.</value>
        /// <param name="row">The zero-based row of the element.</param>
        /// <param name="col">The zero-based column of the element.</param>
        public float this[int row, int col]
        {
            get
            {
                // Reads the sixteen fields as one row-major float array starting at m11, with
                // index = row * 4 + col. This depends on the fields staying in declaration order
                // under the struct's default sequential layout. Reordering the fields or adding
                // one shifts every index.
                int index = row * 4 + col;

                // Only the combined index is range-checked. So (0, 5) passes and reads the same
                // entry as (1, 1), m22, while (4, 0) and (-1, 3) throw.
                if (index < 0 || index > 15)
                    throw new IndexOutOfRangeException();
                // fixed pins this struct while the pointer is in use, which is needed when the
                // matrix lives inside a heap object.
                fixed (float* ptr = &m11)
                    return ptr[index];
            }
            set
            {
                // Same flat index and the same single range check as the getter: (0, 5) writes
                // m22.
                int index = row * 4 + col;
                if (index < 0 || index > 15)
                    throw new IndexOutOfRangeException();
                fixed (float* ptr = &m11)
                    ptr[index] = value;
            }
        }

        #endregion
        #endregion
        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="Matrix44F"/> instance.
        /// </summary>
        /// <param name="m11">The first entry in the first row.</param>
        /// <param name="m12">The second entry in the first row.</param>
        /// <param name="m13">The third entry in the first row.</param>
        /// <param name="m14">The fourth entry in the first row.</param>
        /// <param name="m21">The first entry in the second row.</param>
        /// <param name="m22">The second entry in the second row.</param>
        /// <param name="m23">The third entry in the second row.</param>
        /// <param name="m24">The fourth entry in the second row.</param>
        /// <param name="m31">The first entry in the third row.</param>
        /// <param name="m32">The second entry in the third row.</param>
        /// <param name="m33">The third entry in the third row.</param>
        /// <param name="m34">The fourth entry in the third row.</param>
        /// <param name="m41">The first entry in the fourth row.</param>
        /// <param name="m42">The second entry in the fourth row.</param>
        /// <param name="m43">The third entry in the fourth row.</param>
        /// <param name="m44">The fourth entry in the fourth row.</param>
        public Matrix44F(
            float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            this.m11 = m11; this.m12 = m12; this.m13 = m13; this.m14 = m14;
            this.m21 = m21; this.m22 = m22; this.m23 = m23; this.m24 = m24;
            this.m31 = m31; this.m32 = m32; this.m33 = m33; this.m34 = m34;
            this.m41 = m41; this.m42 = m42; this.m43 = m43; this.m44 = m44;
        }

        /// <summary>
        /// Fills all sixteen entries with v, including m44. new Matrix44F(1) is all ones, not the
        /// identity.
        /// </summary>
        public Matrix44F(float v)
        {
            m11 = v; m12 = v; m13 = v; m14 = v;
            m21 = v; m22 = v; m23 = v; m24 = v;
            m31 = v; m32 = v; m33 = v; m34 = v;
            m41 = v; m42 = v; m43 = v; m44 = v;
        }

        public Matrix44F(ref Quaternion quaternion)
        {
            // Passing this as the out argument assigns every field, which a struct constructor
            // must do before it returns.
            Matrix44F.CreateFromQuaternion(ref quaternion, out this);
        }

        public Matrix44F(Quaternion quaternion)
        {
            Matrix44F.CreateFromQuaternion(ref quaternion, out this);
        }

        public Matrix44F(Vec3DF row1, Vec3DF row2, Vec3DF row3)
        {
            // The three vectors become the rows of the upper 3x3. Column 4 and row 4 are set to
            // those of the identity, so there is no translation.
            m11 = row1.x; m12 = row1.y; m13 = row1.z; m14 = 0.0f;
            m21 = row2.x; m22 = row2.y; m23 = row2.z; m24 = 0.0f;
            m31 = row3.x; m32 = row3.y; m33 = row3.z; m34 = 0.0f;
            m41 = 0.0f; m42 = 0.0f; m43 = 0.0f; m44 = 1.0f;
        }

        public Matrix44F(ref Vec3DF row1, ref Vec3DF row2, ref Vec3DF row3)
        {
            m11 = row1.x; m12 = row1.y; m13 = row1.z; m14 = 0.0f;
            m21 = row2.x; m22 = row2.y; m23 = row2.z; m24 = 0.0f;
            m31 = row3.x; m32 = row3.y; m33 = row3.z; m34 = 0.0f;
            m41 = 0.0f; m42 = 0.0f; m43 = 0.0f; m44 = 1.0f;
        }

        public Matrix44F(Vec4DF row1, Vec4DF row2, Vec4DF row3, Vec4DF row4)
        {
            m11 = row1.x; m12 = row1.y; m13 = row1.z; m14 = row1.w;
            m21 = row2.x; m22 = row2.y; m23 = row2.z; m24 = row2.w;
            m31 = row3.x; m32 = row3.y; m33 = row3.z; m34 = row3.w;
            m41 = row4.x; m42 = row4.y; m43 = row4.z; m44 = row4.w;
        }

        public Matrix44F(ref Vec4DF row1, ref Vec4DF row2, ref Vec4DF row3, ref Vec4DF row4)
        {
            m11 = row1.x; m12 = row1.y; m13 = row1.z; m14 = row1.w;
            m21 = row2.x; m22 = row2.y; m23 = row2.z; m24 = row2.w;
            m31 = row3.x; m32 = row3.y; m33 = row3.z; m34 = row3.w;
            m41 = row4.x; m42 = row4.y; m43 = row4.z; m44 = row4.w;
        }

        public Matrix44F(ref Matrix44D mat)
        {
            // Each double is narrowed to the nearest float, and magnitudes beyond float range
            // become infinity.
            m11 = (float)mat.m11; m12 = (float)mat.m12; m13 = (float)mat.m13; m14 = (float)mat.m14;
            m21 = (float)mat.m21; m22 = (float)mat.m22; m23 = (float)mat.m23; m24 = (float)mat.m24;
            m31 = (float)mat.m31; m32 = (float)mat.m32; m33 = (float)mat.m33; m34 = (float)mat.m34;
            m41 = (float)mat.m41; m42 = (float)mat.m42; m43 = (float)mat.m43; m44 = (float)mat.m44;
        }

        public Matrix44F(Matrix44D mat)
        {
            m11 = (float)mat.m11; m12 = (float)mat.m12; m13 = (float)mat.m13; m14 = (float)mat.m14;
            m21 = (float)mat.m21; m22 = (float)mat.m22; m23 = (float)mat.m23; m24 = (float)mat.m24;
            m31 = (float)mat.m31; m32 = (float)mat.m32; m33 = (float)mat.m33; m34 = (float)mat.m34;
            m41 = (float)mat.m41; m42 = (float)mat.m42; m43 = (float)mat.m43; m44 = (float)mat.m44;
        }
        #endregion
        #region Overloaded operators

        #region Public Members

        #region Arithmetic

        #region Addition
        /// <summary>
        /// Adds two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator +(Matrix44F mat1, Matrix44F mat2)
        {
            Matrix44F result;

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

            return result;
        }

        /// <summary>
        /// Adds a scalar to an instance.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator +(Matrix44F mat1, float v)
        {
            Matrix44F result;
            // Adds v to all sixteen entries, including column 4 and m44. Adding to Identity does
            // not produce a translation.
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
            return result;
        }

        /// <summary>
        /// Adds a scalar to an instance.
        /// </summary>
        /// <param name="v">The left instance.</param>
        /// <param name="mat1">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator +(float v, Matrix44F mat1)
        {
            Matrix44F result;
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
            return result;
        }

        /// <summary>
        /// Add two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Add(ref Matrix44F mat1, ref Matrix44F mat2, out Matrix44F result)
        {
            // Entry by entry. Each result entry reads only the same entries of the inputs, so
            // result may be the same variable as mat1 or mat2.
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
        /// Adds two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Add(Matrix44F mat1, Matrix44F mat2)
        {
            Matrix44F result;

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

            return result;
        }

        /// <summary>
        /// Add two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Add(ref Matrix44F mat1, float v, out Matrix44F result)
        {
            // Each result entry reads only the same entry of mat1, so result may be the same
            // variable as mat1.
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
        /// Add two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Add(Matrix44F mat1, float v)
        {
            Matrix44F result;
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
            return result;
        }
        #endregion

        #region Subtract
        /// <summary>
        /// Subtracts two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator -(Matrix44F mat1, Matrix44F mat2)
        {
            Matrix44F result;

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

            return result;
        }

        /// <summary>
        /// Subtracts two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator -(Matrix44F mat1, float v)
        {
            Matrix44F result;
            // Subtracts v from all sixteen entries, including column 4 and m44.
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
            return result;
        }

        /// <summary>
        /// Subtracts two instances.
        /// </summary>
        /// <param name="v">The left instance.</param>
        /// <param name="mat1">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator -(float v, Matrix44F mat1)
        {
            Matrix44F result;
            result.m11 = v - mat1.m11;
            result.m12 = v - mat1.m12;
            result.m13 = v - mat1.m13;
            result.m14 = v - mat1.m14;

            result.m21 = v - mat1.m21;
            result.m22 = v - mat1.m22;
            result.m23 = v - mat1.m23;
            result.m24 = v - mat1.m24;

            result.m31 = v - mat1.m31;
            result.m32 = v - mat1.m32;
            result.m33 = v - mat1.m33;
            result.m34 = v - mat1.m34;

            result.m41 = v - mat1.m41;
            result.m42 = v - mat1.m42;
            result.m43 = v - mat1.m43;
            result.m44 = v - mat1.m44;
            return result;
        }

        /// <summary>
        /// Subtracts two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Subtract(ref Matrix44F mat1, ref Matrix44F mat2, out Matrix44F result)
        {
            // Entry by entry. Each result entry reads only the same entries of the inputs, so
            // result may be the same variable as mat1 or mat2.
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
        /// Subtracts two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Subtract(Matrix44F mat1, Matrix44F mat2)
        {
            Matrix44F result;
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
            return result;
        }

        /// <summary>
        /// Subtracts two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Subtract(ref Matrix44F mat1, float v, out Matrix44F result)
        {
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
        /// Subtracts two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Subtract(Matrix44F mat1, float v)
        {
            Matrix44F result;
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
            return result;
        }
        #endregion

        #region Multiply
        /// <summary>
        /// Multiplies two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator *(Matrix44F mat1, Matrix44F mat2)
        {
            // Standard row-by-column product. With row vectors, v * (mat1 * mat2) applies mat1
            // first and then mat2. So scale * rotation * translation scales, then rotates, then
            // moves.
            float m11_ = (((mat1.m11 * mat2.m11) + (mat1.m12 * mat2.m21)) + (mat1.m13 * mat2.m31)) + (mat1.m14 * mat2.m41);
            float m12_ = (((mat1.m11 * mat2.m12) + (mat1.m12 * mat2.m22)) + (mat1.m13 * mat2.m32)) + (mat1.m14 * mat2.m42);
            float m13_ = (((mat1.m11 * mat2.m13) + (mat1.m12 * mat2.m23)) + (mat1.m13 * mat2.m33)) + (mat1.m14 * mat2.m43);
            float m14_ = (((mat1.m11 * mat2.m14) + (mat1.m12 * mat2.m24)) + (mat1.m13 * mat2.m34)) + (mat1.m14 * mat2.m44);

            float m21_ = (((mat1.m21 * mat2.m11) + (mat1.m22 * mat2.m21)) + (mat1.m23 * mat2.m31)) + (mat1.m24 * mat2.m41);
            float m22_ = (((mat1.m21 * mat2.m12) + (mat1.m22 * mat2.m22)) + (mat1.m23 * mat2.m32)) + (mat1.m24 * mat2.m42);
            float m23_ = (((mat1.m21 * mat2.m13) + (mat1.m22 * mat2.m23)) + (mat1.m23 * mat2.m33)) + (mat1.m24 * mat2.m43);
            float m24_ = (((mat1.m21 * mat2.m14) + (mat1.m22 * mat2.m24)) + (mat1.m23 * mat2.m34)) + (mat1.m24 * mat2.m44);

            float m31_ = (((mat1.m31 * mat2.m11) + (mat1.m32 * mat2.m21)) + (mat1.m33 * mat2.m31)) + (mat1.m34 * mat2.m41);
            float m32_ = (((mat1.m31 * mat2.m12) + (mat1.m32 * mat2.m22)) + (mat1.m33 * mat2.m32)) + (mat1.m34 * mat2.m42);
            float m33_ = (((mat1.m31 * mat2.m13) + (mat1.m32 * mat2.m23)) + (mat1.m33 * mat2.m33)) + (mat1.m34 * mat2.m43);
            float m34_ = (((mat1.m31 * mat2.m14) + (mat1.m32 * mat2.m24)) + (mat1.m33 * mat2.m34)) + (mat1.m34 * mat2.m44);

            float m41_ = (((mat1.m41 * mat2.m11) + (mat1.m42 * mat2.m21)) + (mat1.m43 * mat2.m31)) + (mat1.m44 * mat2.m41);
            float m42_ = (((mat1.m41 * mat2.m12) + (mat1.m42 * mat2.m22)) + (mat1.m43 * mat2.m32)) + (mat1.m44 * mat2.m42);
            float m43_ = (((mat1.m41 * mat2.m13) + (mat1.m42 * mat2.m23)) + (mat1.m43 * mat2.m33)) + (mat1.m44 * mat2.m43);
            float m44_ = (((mat1.m41 * mat2.m14) + (mat1.m42 * mat2.m24)) + (mat1.m43 * mat2.m34)) + (mat1.m44 * mat2.m44);

            Matrix44F result;
            result.m11 = m11_;
            result.m12 = m12_;
            result.m13 = m13_;
            result.m14 = m14_;

            result.m21 = m21_;
            result.m22 = m22_;
            result.m23 = m23_;
            result.m24 = m24_;

            result.m31 = m31_;
            result.m32 = m32_;
            result.m33 = m33_;
            result.m34 = m34_;

            result.m41 = m41_;
            result.m42 = m42_;
            result.m43 = m43_;
            result.m44 = m44_;

            return result;
        }

        /// <summary>
        /// Multiplies an instance by a scalar.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator *(Matrix44F mat1, float v)
        {
            Matrix44F result;
            // Scales all sixteen entries, including column 4 and m44, so this is not CreateScale.
            // Example: Identity * 2 maps (1, 1, 1) to (2, 2, 2) through operator *. Project
            // divides by w = 2 and returns (1, 1, 1).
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
            return result;
        }

        /// <summary>
        /// Multiplies an instance by a scalar.
        /// </summary>
        /// <param name="v">The left instance.</param>
        /// <param name="mat1">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator *(float v, Matrix44F mat1)
        {
            Matrix44F result;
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
            return result;
        }

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DF"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="mat1">The matrix to use.</param>
        /// <param name="v">The vector to use.</param>
        /// <returns>The result of the operation.</returns>
        public static Vec3DF operator *(Matrix44F mat1, Vec3DF v)
        {
            Vec3DF result;
            // Despite the operand order, v is a row vector with w = 1, multiplied on the left as v
            // * M. Row 4 supplies the translation. Column 4 is ignored, so no perspective divide
            // happens; use Project with projection matrices. Example: CreateTranslation(1, 2, 3)
            // maps (0, 0, 0) to (1, 2, 3).
            result.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            result.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            result.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;

            return result;
        }

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DF"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="v">The vector to use.</param>
        /// <param name="mat1">The matrix to use.</param>
        /// <returns>The result of the operation.</returns>
        public static Vec3DF operator *(Vec3DF v, Matrix44F mat1) => mat1 * v;

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DD"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="mat1">The matrix to use.</param>
        /// <param name="v">The vector to use.</param>
        /// <returns>The result of the operation.</returns>
        public static Vec3DD operator *(Matrix44F mat1, Vec3DD v)
        {
            // The float entries are widened to double. The result has double storage but only the
            // matrix's float precision.
            Vec3DD result;
            result.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            result.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            result.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;
            return result;
        }

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DD"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="v">The vector to use.</param>
        /// <param name="mat1">The matrix to use.</param>
        /// <returns>The result of the operation.</returns>
        public static Vec3DD operator *(Vec3DD v, Matrix44F mat1) => mat1 * v;

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DD"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="mat1">The matrix to use.</param>
        /// <param name="v">The vector to use.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Multiply(ref Matrix44F mat1, ref Vec3DD v, out Vec3DD result)
        {
            // Computed into vec first, so v and result may be the same variable.
            Vec3DD vec;
            vec.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            vec.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            vec.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;
            result = vec;
        }

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DD"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="mat1">The matrix to use.</param>
        /// <param name="v">The vector to use.</param>
        /// <returns>The result of the operation.</returns>
        public static Vec3DD Multiply(Matrix44F mat1, Vec3DD v)
        {
            Vec3DD result;
            result.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            result.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            result.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;

            return result;
        }

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DF"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="mat1">The matrix to use.</param>
        /// <param name="v">The vector to use.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Multiply(ref Matrix44F mat1, ref Vec3DF v, out Vec3DF result)
        {
            // Computed into vec first, so v and result may be the same variable.
            Vec3DF vec;
            vec.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            vec.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            vec.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;

            result = vec;
        }

        /// <summary>
        /// Multiplies a <see cref="SelmeTix.Matrix44F"/> with a <see cref="SelmeTix.Vec3DF"/>. The 4th component of the vector is assumed to be 1 in order to be able to multiply it with the matrix.
        /// </summary>
        /// <param name="mat1">The matrix to use.</param>
        /// <param name="v">The vector to use.</param>
        /// <returns>The result of the operation.</returns>
        public static Vec3DF Multiply(Matrix44F mat1, Vec3DF v)
        {
            Vec3DF result;
            result.x = v.x * mat1.m11 + v.y * mat1.m21 + v.z * mat1.m31 + mat1.m41;
            result.y = v.x * mat1.m12 + v.y * mat1.m22 + v.z * mat1.m32 + mat1.m42;
            result.z = v.x * mat1.m13 + v.y * mat1.m23 + v.z * mat1.m33 + mat1.m43;

            return result;
        }
        
        /// <summary>
        /// Multiplies two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Multiply(ref Matrix44F mat1, ref Matrix44F mat2, out Matrix44F result)
        {
            // All sixteen products go into locals before result is written, so result may be the
            // same variable as mat1 or mat2.
            float m11_ = (((mat1.m11 * mat2.m11) + (mat1.m12 * mat2.m21)) + (mat1.m13 * mat2.m31)) + (mat1.m14 * mat2.m41),
                m12_ = (((mat1.m11 * mat2.m12) + (mat1.m12 * mat2.m22)) + (mat1.m13 * mat2.m32)) + (mat1.m14 * mat2.m42),
                m13_ = (((mat1.m11 * mat2.m13) + (mat1.m12 * mat2.m23)) + (mat1.m13 * mat2.m33)) + (mat1.m14 * mat2.m43),
                m14_ = (((mat1.m11 * mat2.m14) + (mat1.m12 * mat2.m24)) + (mat1.m13 * mat2.m34)) + (mat1.m14 * mat2.m44),

            m21_ = (((mat1.m21 * mat2.m11) + (mat1.m22 * mat2.m21)) + (mat1.m23 * mat2.m31)) + (mat1.m24 * mat2.m41),
            m22_ = (((mat1.m21 * mat2.m12) + (mat1.m22 * mat2.m22)) + (mat1.m23 * mat2.m32)) + (mat1.m24 * mat2.m42),
            m23_ = (((mat1.m21 * mat2.m13) + (mat1.m22 * mat2.m23)) + (mat1.m23 * mat2.m33)) + (mat1.m24 * mat2.m43),
            m24_ = (((mat1.m21 * mat2.m14) + (mat1.m22 * mat2.m24)) + (mat1.m23 * mat2.m34)) + (mat1.m24 * mat2.m44),

            m31_ = (((mat1.m31 * mat2.m11) + (mat1.m32 * mat2.m21)) + (mat1.m33 * mat2.m31)) + (mat1.m34 * mat2.m41),
            m32_ = (((mat1.m31 * mat2.m12) + (mat1.m32 * mat2.m22)) + (mat1.m33 * mat2.m32)) + (mat1.m34 * mat2.m42),
            m33_ = (((mat1.m31 * mat2.m13) + (mat1.m32 * mat2.m23)) + (mat1.m33 * mat2.m33)) + (mat1.m34 * mat2.m43),
            m34_ = (((mat1.m31 * mat2.m14) + (mat1.m32 * mat2.m24)) + (mat1.m33 * mat2.m34)) + (mat1.m34 * mat2.m44),

            m41_ = (((mat1.m41 * mat2.m11) + (mat1.m42 * mat2.m21)) + (mat1.m43 * mat2.m31)) + (mat1.m44 * mat2.m41),
            m42_ = (((mat1.m41 * mat2.m12) + (mat1.m42 * mat2.m22)) + (mat1.m43 * mat2.m32)) + (mat1.m44 * mat2.m42),
            m43_ = (((mat1.m41 * mat2.m13) + (mat1.m42 * mat2.m23)) + (mat1.m43 * mat2.m33)) + (mat1.m44 * mat2.m43),
            m44_ = (((mat1.m41 * mat2.m14) + (mat1.m42 * mat2.m24)) + (mat1.m43 * mat2.m34)) + (mat1.m44 * mat2.m44);

            result.m11 = m11_;
            result.m12 = m12_;
            result.m13 = m13_;
            result.m14 = m14_;

            result.m21 = m21_;
            result.m22 = m22_;
            result.m23 = m23_;
            result.m24 = m24_;

            result.m31 = m31_;
            result.m32 = m32_;
            result.m33 = m33_;
            result.m34 = m34_;

            result.m41 = m41_;
            result.m42 = m42_;
            result.m43 = m43_;
            result.m44 = m44_;
        }

        /// <summary>
        /// Multiplies two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Multiply(Matrix44F mat1, Matrix44F mat2)
        {
            // Writes straight into result. The arguments are copies, so nothing read later can be
            // overwritten.
            Matrix44F result;
            result.m11 = (((mat1.m11 * mat2.m11) + (mat1.m12 * mat2.m21)) + (mat1.m13 * mat2.m31)) + (mat1.m14 * mat2.m41);
            result.m12 = (((mat1.m11 * mat2.m12) + (mat1.m12 * mat2.m22)) + (mat1.m13 * mat2.m32)) + (mat1.m14 * mat2.m42);
            result.m13 = (((mat1.m11 * mat2.m13) + (mat1.m12 * mat2.m23)) + (mat1.m13 * mat2.m33)) + (mat1.m14 * mat2.m43);
            result.m14 = (((mat1.m11 * mat2.m14) + (mat1.m12 * mat2.m24)) + (mat1.m13 * mat2.m34)) + (mat1.m14 * mat2.m44);

            result.m21 = (((mat1.m21 * mat2.m11) + (mat1.m22 * mat2.m21)) + (mat1.m23 * mat2.m31)) + (mat1.m24 * mat2.m41);
            result.m22 = (((mat1.m21 * mat2.m12) + (mat1.m22 * mat2.m22)) + (mat1.m23 * mat2.m32)) + (mat1.m24 * mat2.m42);
            result.m23 = (((mat1.m21 * mat2.m13) + (mat1.m22 * mat2.m23)) + (mat1.m23 * mat2.m33)) + (mat1.m24 * mat2.m43);
            result.m24 = (((mat1.m21 * mat2.m14) + (mat1.m22 * mat2.m24)) + (mat1.m23 * mat2.m34)) + (mat1.m24 * mat2.m44);

            result.m31 = (((mat1.m31 * mat2.m11) + (mat1.m32 * mat2.m21)) + (mat1.m33 * mat2.m31)) + (mat1.m34 * mat2.m41);
            result.m32 = (((mat1.m31 * mat2.m12) + (mat1.m32 * mat2.m22)) + (mat1.m33 * mat2.m32)) + (mat1.m34 * mat2.m42);
            result.m33 = (((mat1.m31 * mat2.m13) + (mat1.m32 * mat2.m23)) + (mat1.m33 * mat2.m33)) + (mat1.m34 * mat2.m43);
            result.m34 = (((mat1.m31 * mat2.m14) + (mat1.m32 * mat2.m24)) + (mat1.m33 * mat2.m34)) + (mat1.m34 * mat2.m44);

            result.m41 = (((mat1.m41 * mat2.m11) + (mat1.m42 * mat2.m21)) + (mat1.m43 * mat2.m31)) + (mat1.m44 * mat2.m41);
            result.m42 = (((mat1.m41 * mat2.m12) + (mat1.m42 * mat2.m22)) + (mat1.m43 * mat2.m32)) + (mat1.m44 * mat2.m42);
            result.m43 = (((mat1.m41 * mat2.m13) + (mat1.m42 * mat2.m23)) + (mat1.m43 * mat2.m33)) + (mat1.m44 * mat2.m43);
            result.m44 = (((mat1.m41 * mat2.m14) + (mat1.m42 * mat2.m24)) + (mat1.m43 * mat2.m34)) + (mat1.m44 * mat2.m44);

            return result;
        }

        /// <summary>
        /// Multiplies an instance by a scalar.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Multiply(ref Matrix44F mat1, float v, out Matrix44F result)
        {
            // Scales all sixteen entries including m44. Each result entry reads only the same
            // entry of mat1, so result may be the same variable.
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
        /// Multiplies an instance by a scalar.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Multiply(Matrix44F mat1, float v)
        {
            Matrix44F result;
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
            return result;
        }
        #endregion

        #region Division
        /// <summary>
        /// Divides two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator /(Matrix44F mat1, Matrix44F mat2)
        {
            Matrix44F result;

            // Entry-by-entry quotient, not multiplication by an inverse; Invert provides that. A
            // zero entry in mat2 yields an infinite or NaN entry. Dividing by Identity therefore
            // gives NaN or infinity everywhere off the diagonal.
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

            return result;
        }

        /// <summary>
        /// Divides an instance by a scalar.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator /(Matrix44F mat1, float v)
        {
            // Divides once and multiplies sixteen times, so results can differ from true division
            // in the last bit. v = 0 gives an infinite reciprocal: nonzero entries become infinite
            // and zero entries become NaN.
            v = 1.0f / v;
            Matrix44F result;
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
            return result;
        }

        /// <summary>
        /// Divides an instance by a scalar.
        /// </summary>
        /// <param name="v">The left instance.</param>
        /// <param name="mat1">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F operator /(float v, Matrix44F mat1)
        {
            Matrix44F result;
            result.m11 = v / mat1.m11;
            result.m12 = v / mat1.m12;
            result.m13 = v / mat1.m13;
            result.m14 = v / mat1.m14;

            result.m21 = v / mat1.m21;
            result.m22 = v / mat1.m22;
            result.m23 = v / mat1.m23;
            result.m24 = v / mat1.m24;

            result.m31 = v / mat1.m31;
            result.m32 = v / mat1.m32;
            result.m33 = v / mat1.m33;
            result.m34 = v / mat1.m34;

            result.m41 = v / mat1.m41;
            result.m42 = v / mat1.m42;
            result.m43 = v / mat1.m43;
            result.m44 = v / mat1.m44;
            return result;
        }

        /// <summary>
        /// Divides two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Divide(ref Matrix44F mat1, ref Matrix44F mat2, out Matrix44F result)
        {
            // Each entry reads only the same entries of the inputs, so result may share a variable
            // with mat1 or mat2. A zero entry in mat2 gives an infinite or NaN entry.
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
        /// Divides two instances.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="mat2">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Divide(Matrix44F mat1, Matrix44F mat2)
        {
            Matrix44F result;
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
            return result;
        }

        /// <summary>
        /// Divides an instance by a scalar.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Divide(ref Matrix44F mat1, float v, out Matrix44F result)
        {
            // Same reciprocal step as operator /. v = 0 makes nonzero entries infinite and zero
            // entries NaN.
            v = 1.0f / v;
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
        /// Divides an instance by a scalar.
        /// </summary>
        /// <param name="mat1">The left instance.</param>
        /// <param name="v">The right instance.</param>
        /// <returns>The result of the operation.</returns>
        public static Matrix44F Divide(Matrix44F mat1, float v)
        {
            v = 1.0f / v;
            Matrix44F result;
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
            return result;
        }

        #endregion

        #endregion

        #region Static

        #region CreateScale

        /// <summary>
        /// Creates a scale matrix.
        /// </summary>
        /// <param name="xScale">Scale value for the x-axis.</param>
        /// <param name="yScale">Scale value for the y-axis.</param>
        /// <param name="zScale">Scale value for the z-axis.</param>
        /// <param name="result">A scale matrix.</param>
        public static void CreateScale(float xScale, float yScale, float zScale, out Matrix44F result)
        {
            // Diagonal scale with m44 = 1. Under row vectors, CreateScale(s) * M scales before M
            // acts. Any zero factor makes the matrix singular.
            result.m11 = xScale;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = yScale;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = zScale;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a scale matrix.
        /// </summary>
        /// <param name="xScale">Scale value for the x-axis.</param>
        /// <param name="yScale">Scale value for the y-axis.</param>
        /// <param name="zScale">Scale value for the z-axis.</param>
        /// <returns>A scale matrix.</returns>
        public static Matrix44F CreateScale(float xScale, float yScale, float zScale)
        {
            Matrix44F result;
            result.m11 = xScale;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = yScale;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = zScale;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a scale matrix.
        /// </summary>
        /// <param name="scale">Scale value.</param>
        /// <param name="result">A scale matrix.</param>
        public static void CreateScale(ref Vec3DF scale, out Matrix44F result)
        {
            result.m11 = scale.x;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = scale.y;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = scale.z;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a scale matrix.
        /// </summary>
        /// <param name="scale">Scale value.</param>
        /// <returns>A scale matrix.</returns>
        public static Matrix44F CreateScale(Vec3DF scale)
        {
            Matrix44F result;
            result.m11 = scale.x;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;
            result.m21 = 0.0f;
            result.m22 = scale.y;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = scale.z;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a scale matrix.
        /// </summary>
        /// <param name="scale">Scale value.</param>
        /// <param name="result">A scale matrix.</param>
        public static void CreateScale(float scale, out Matrix44F result)
        {
            result.m11 = scale;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = scale;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = scale;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        public static Matrix44F CreateScale(float scale)
        {
            Matrix44F result;
            result.m11 = scale;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = scale;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = scale;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }

        #endregion

        #region CreateRotation

        /// <summary>
        /// Creates a rotation matrix for rotating points around the z-axis.
        /// </summary>
        /// <param name="radians">The amount, in radians, by which to rotate around the z-axis.</param>
        /// <param name="result">The rotation matrix.</param>
        public static void CreateRotationZ(float radians, out Matrix44F result)
        {
            // Row-vector convention: (1, 0, 0) times this matrix is (cos, sin, 0), so positive
            // radians turn +X toward +Y. The float angle is widened to double for Math.Cos and
            // Math.Sin, and exact zeros are not produced: radians = (float)(pi/2) gives a cosine
            // of about -4.4e-8.
            float val1 = (float)System.Math.Cos(radians);
            float val2 = (float)System.Math.Sin(radians);
            result.m11 = val1;
            result.m12 = val2;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = -val2;
            result.m22 = val1;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a rotation matrix for rotating points around the z-axis.
        /// </summary>
        /// <param name="radians">The amount, in radians, by which to rotate around the z-axis.</param>
        /// <returns>The rotation matrix.</returns>
        public static Matrix44F CreateRotationZ(float radians)
        {
            // Same as the out overload; keep the two in step.
            Matrix44F result;
            float val1 = (float)System.Math.Cos(radians);
            float val2 = (float)System.Math.Sin(radians);

            result.m11 = val1;
            result.m12 = val2;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = -val2;
            result.m22 = val1;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a rotation matrix for rotating points around the y-axis.
        /// </summary>
        /// <param name="radians">The amount, in radians, by which to rotate around the y-axis.</param>
        /// <param name="result">The rotation matrix.</param>
        public static void CreateRotationY(float radians, out Matrix44F result)
        {
            // (0, 0, 1) times this matrix is (sin, 0, cos), so positive radians turn +Z toward +X.
            float val1 = (float)System.Math.Cos(radians);
            float val2 = (float)System.Math.Sin(radians);

            result.m11 = val1;
            result.m12 = 0.0f;
            result.m13 = -val2;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 1.0f;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = val2;
            result.m32 = 0.0f;
            result.m33 = val1;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a rotation matrix for rotating points around the y-axis.
        /// </summary>
        /// <param name="radians">The amount, in radians, by which to rotate around the y-axis.</param>
        /// <returns>The rotation matrix.</returns>
        public static Matrix44F CreateRotationY(float radians)
        {
            Matrix44F result;
            float val1 = (float)System.Math.Cos(radians);
            float val2 = (float)System.Math.Sin(radians);

            result.m11 = val1;
            result.m12 = 0.0f;
            result.m13 = -val2;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 1.0f;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = val2;
            result.m32 = 0.0f;
            result.m33 = val1;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a rotation matrix for rotating points around the x-axis.
        /// </summary>
        /// <param name="radians">The amount, in radians, by which to rotate around the x-axis.</param>
        /// <param name="result">The rotation matrix.</param>
        public static void CreateRotationX(float radians, out Matrix44F result)
        {
            // (0, 1, 0) times this matrix is (0, cos, sin), so positive radians turn +Y toward +Z.
            float val1 = (float)System.Math.Cos(radians);
            float val2 = (float)System.Math.Sin(radians);

            result.m11 = 1.0f;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = val1;
            result.m23 = val2;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = -val2;
            result.m33 = val1;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a rotation matrix for rotating points around the x-axis.
        /// </summary>
        /// <param name="radians">The amount, in radians, by which to rotate around the x-axis.</param>
        /// <returns>A rotation matrix.</returns>
        public static Matrix44F CreateRotationX(float radians)
        {
            Matrix44F result;
            float val1 = (float)System.Math.Cos(radians);
            float val2 = (float)System.Math.Sin(radians);

            result.m11 = 1.0f;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = val1;
            result.m23 = val2;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = -val2;
            result.m33 = val1;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }
        #endregion

        #region SelfScale

        /// <summary>
        /// Scales the rows of the upper 3x3 part of this matrix in place.
        /// </summary>
        /// <param name="scale">The scale values for the x, y and z axes.</param>
        public void SelfScale(ref Vec3DF scale)
        {
            // Multiplying rows 1 to 3 equals CreateScale(scale) * this: the scale acts in local
            // space before the existing rotation and translation. Row 4 and column 4 are
            // untouched, so the position stays. Example: on CreateTranslation(5, 0, 0), a scale of
            // (2, 2, 2) gives a diagonal of 2 with m41 still 5.
            m11 *= scale.x;
            m12 *= scale.x;
            m13 *= scale.x;

            m21 *= scale.y;
            m22 *= scale.y;
            m23 *= scale.y;

            m31 *= scale.z;
            m32 *= scale.z;
            m33 *= scale.z;
        }

        /// <summary>
        /// Scales the rows of the upper 3x3 part of this matrix in place.
        /// </summary>
        /// <param name="sx">Scale value for the x-axis.</param>
        /// <param name="sy">Scale value for the y-axis.</param>
        /// <param name="sz">Scale value for the z-axis.</param>
        public void SelfScale(float sx, float sy, float sz)
        {
            m11 *= sx;
            m12 *= sx;
            m13 *= sx;

            m21 *= sy;
            m22 *= sy;
            m23 *= sy;

            m31 *= sz;
            m32 *= sz;
            m33 *= sz;
        }
        #endregion

        #region PerspectiveProjection

        /// <summary>
        /// Creates an perspective projection matrix.
        /// </summary>
        /// <param name="fovy">Angle of the field of view in the y direction (in radians)</param>
        /// <param name="aspect">Aspect ratio of the view (width / height)</param>
        /// <param name="znear">Distance to the near clip plane</param>
        /// <param name="zfar">Distance to the far clip plane</param>
        /// <param name="result">A projection matrix for a left-handed coordinate system.</param>
        public static void CreatePerspectiveFOV(float fovy, float aspect, float znear, float zfar, out Matrix44F result)
        {
            // Cotangent of half the vertical field of view. fovy must lie strictly between 0 and
            // pi: at 0, tan is 0 and the scale is infinite. Example: fovy = pi/2 gives 1, and with
            // aspect 16/9, m11 = 0.5625.
            float angle = 1.0f / (float)System.Math.Tan(fovy * 0.5f);

            result.m11 = angle / aspect;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = angle;
            result.m23 = 0.0f;
            result.m24 = 0.0f;
            result.m31 = 0.0f;
            result.m32 = 0.0f;
            // m34 = 1 copies view z into w. After the divide, m33 and m43 map z = znear to 0 and z
            // = zfar to 1. Example with znear = 1, zfar = 101: m33 = 1.01 and m43 = -1.01. Then z
            // = 101 gives (102.01 - 1.01) / 101 = 1. zfar equal to znear divides by zero.
            result.m33 = zfar / (zfar - znear);
            result.m34 = 1.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = (-znear * zfar) / (zfar - znear);
            // m44 = 0, so w comes only from z. The result is meant for Project, not for the
            // operators and Transform, which take w = 1 and skip the divide.
            result.m44 = 0.0f;
        }

        /// <summary>
        /// Creates an perspective projection matrix.
        /// </summary>
        /// <param name="fovy">Angle of the field of view in the y direction (in radians)</param>
        /// <param name="aspect">Aspect ratio of the view (width / height)</param>
        /// <param name="znear">Distance to the near clip plane</param>
        /// <param name="zfar">Distance to the far clip plane</param>
        /// <returns>A projection matrix for a left-handed coordinate system.</returns>
        public static Matrix44F CreatePerspectiveFOV(float fovy, float aspect, float znear, float zfar)
        {
            // Same as the out overload above; keep the two in step.
            float angle = (1.0f / (float)System.Math.Tan(fovy * 0.5f));
            Matrix44F result;

            result.m11 = angle / aspect;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = angle;
            result.m23 = 0.0f;
            result.m24 = 0.0f;
            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = zfar / (zfar - znear);
            result.m34 = 1.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = (-znear * zfar) / (zfar - znear);
            result.m44 = 0.0f;
            return result;
        }

        /// <summary>
        /// Creates a left-handed, perspective projection matrix.
        /// </summary>
        /// <param name="width">Width of the viewing volume</param>
        /// <param name="height">Height of the viewing volume</param>
        /// <param name="znear">Distance to the near clip plane</param>
        /// <param name="zfar">Distance to the far clip plane</param>
        /// <param name="result">A perspective projection matrix.</param>
        public static void CreatePerspective(float width, float height, float znear, float zfar, out Matrix44F result)
        {
            // width and height are the extent of the view volume at the near plane. Example: width
            // = height = 2 with znear = 1 gives m11 = m22 = 1, the same as CreatePerspectiveFOV
            // with fovy = pi/2 and aspect 1.
            result.m11 = 2.0f * znear / width;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 2.0f * znear / height;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = zfar / (zfar - znear);
            result.m34 = 1.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            // (znear * zfar) / (znear - zfar) equals the -znear * zfar / (zfar - znear) of
            // CreatePerspectiveFOV. Both send znear to depth 0 and zfar to 1.
            result.m43 = (znear * zfar) / (znear - zfar);
            result.m44 = 0.0f;
        }

        /// <summary>
        /// Creates a left-handed, perspective projection matrix.
        /// </summary>
        /// <param name="width">Width of the viewing volume</param>
        /// <param name="height">Height of the viewing volume</param>
        /// <param name="znear">Distance to the near clip plane</param>
        /// <param name="zfar">Distance to the far clip plane</param>
        /// <returns>A perspective projection matrix.</returns>
        public static Matrix44F CreatePerspective(float width, float height, float znear, float zfar)
        {
            Matrix44F result;

            result.m11 = 2.0f * znear / width;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 2.0f * znear / height;
            result.m23 = 0.0f;
            result.m24 = 0.0f;
            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = zfar / (zfar - znear);
            result.m34 = 1.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = (znear * zfar) / (znear - zfar);
            result.m44 = 0.0f;
            return result;
        }
        #endregion

        #region Orthographic

        /// <summary>
        /// Creates an orthographic perspective matrix.
        /// </summary>
        /// <param name="width">Width of the view volume.</param>
        /// <param name="height">Height of the view volume.</param>
        /// <param name="znear">Distance to the near clip plane.</param>
        /// <param name="zfar">Distance to the far clip plane.</param>
        /// <param name="result">An orthographic perspective matrix.</param>
        public static void CreateOrthograpic(float width, float height, float znear, float zfar, out Matrix44F result)
        {
            // Maps x in [-width/2, width/2] and y in [-height/2, height/2] onto [-1, 1], centered
            // on the view axis. z goes from znear to 0 and from zfar to 1. Example with znear = 1,
            // zfar = 11: val3 = 0.1 and m43 = -0.1, so z = 11 gives 1.1 - 0.1 = 1. width, height
            // and zfar - znear must be nonzero.
            float val1 = 2.0f / width;
            float val2 = 2.0f / height;
            float val3 = 1.0f / (zfar - znear);

            result.m11 = val1;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = val2;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = val3;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = -znear / (zfar - znear);
            // m44 = 1 keeps w at 1, so no divide is needed after this projection.
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates an orthographic perspective matrix.
        /// </summary>
        /// <param name="width">Width of the view volume.</param>
        /// <param name="height">Height of the view volume.</param>
        /// <param name="znear">Distance to the near clip plane.</param>
        /// <param name="zfar">Distance to the far clip plane.</param>
        /// <returns>An orthographic perspective matrix.</returns>
        public static Matrix44F CreateOrthograpic(float width, float height, float znear, float zfar)
        {
            float val1 = 2.0f / width;
            float val2 = 2.0f / height;
            float val3 = 1.0f / (zfar - znear);
            Matrix44F result;

            result.m11 = val1;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = val2;
            result.m23 = 0.0f;
            result.m24 = 0.0f;
            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = val3;
            result.m34 = 0.0f;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = -znear / (zfar - znear);
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Create a orthogonal perpective matrix.
        /// </summary>
        /// <param name="xmin">minimum x-value of the yiew box.</param>
        /// <param name="xmax">maximum x-value of the view box.</param>
        /// <param name="ymin">minimum y-value of the view box.</param>
        /// <param name="ymax">maximum y-value of the view box.</param>
        /// <param name="zmin">minimum z-value of the view box.</param>
        /// <param name="zmax">maximum z-value of the view box.</param>
        /// <returns>An orthographic perspective matrix.</returns>
        public static Matrix44F CreateOrthograpic(float xmin, float xmax, float ymin, float ymax, float zmin, float zmax)
        {
            // Starts from Identity, so every entry not set below, including column 4, already
            // holds its final value.
            Matrix44F ret = Identity;

            // Maps [xmin, xmax] and [ymin, ymax] onto [-1, 1], and [zmin, zmax] onto [0, 1].
            // Example with xmin = 0, xmax = 800: m11 = 0.0025 and m41 = 800 / -800 = -1. So x = 0
            // goes to -1 and x = 800 to 1. Equal bounds on any axis divide by zero.
            ret.m11 = 2.0f / (xmax - xmin);
            ret.m22 = 2.0f / (ymax - ymin);
            ret.m33 = 1.0f / (zmax - zmin);

            ret.m41 = (xmin + xmax) / (xmin - xmax);
            ret.m42 = (ymin + ymax) / (ymin - ymax);
            // zmin / (zmin - zmax) equals -zmin / (zmax - zmin), so z = zmin lands on depth 0.
            ret.m43 = zmin / (zmin - zmax);
            ret.m44 = 1.0f;
            return ret;
        }

        public static void CreateOrthograpic(float xmin, float xmax, float ymin, float ymax, float zmin, float zmax, out Matrix44F res)
        {
            res = Identity;

            res.m11 = 2.0f / (xmax - xmin);
            res.m22 = 2.0f / (ymax - ymin);
            res.m33 = 1.0f / (zmax - zmin);

            res.m41 = (xmin + xmax) / (xmin - xmax);
            res.m42 = (ymin + ymax) / (ymin - ymax);
            res.m43 = zmin / (zmin - zmax);
            res.m44 = 1.0f;
        }

        public static Matrix44F CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane,
            float zFarPlane)
        {
            Matrix44F ortho;
            // The x mapping matches CreateOrthograpic with bounds. m42 = (top + bottom) / (bottom
            // - top) sends bottom to -1 and top to 1.
            ortho.m11 = 2.0f / (right - left);
            ortho.m12 = 0.0f;
            ortho.m13 = 0.0f;
            ortho.m14 = 0.0f;

            ortho.m21 = 0.0f;
            ortho.m22 = 2.0f / (top - bottom);
            ortho.m23 = 0.0f;
            ortho.m24 = 0.0f;
            ortho.m31 = 0.0f;
            ortho.m32 = 0.0f;
            // Depth uses the opposite sign: m33 is negative, so view z = -zNearPlane maps to 0 and
            // z = -zFarPlane maps to 1. Example with near 1 and far 11: m33 = m43 = -0.1, and z =
            // -11 gives 1.1 - 0.1 = 1. Replacing this with CreateOrthograpic, or the reverse,
            // flips the depth direction.
            ortho.m33 = 1.0f / (zNearPlane - zFarPlane);
            ortho.m34 = 0.0f;
            ortho.m41 = (left + right) / (left - right);
            ortho.m42 = (top + bottom) / (bottom - top);
            ortho.m43 = zNearPlane / (zNearPlane - zFarPlane);
            ortho.m44 = 1.0f;
            return ortho;
        }

        public static void CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane,
            float zFarPlane, out Matrix44F result)
        {
            result.m11 = 2.0f / (right - left);
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 2.0f / (top - bottom);
            result.m23 = 0.0f;
            result.m24 = 0.0f;
            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f / (zNearPlane - zFarPlane);
            result.m34 = 0.0f;
            result.m41 = (left + right) / (left - right);
            result.m42 = (top + bottom) / (bottom - top);
            result.m43 = zNearPlane / (zNearPlane - zFarPlane);
            result.m44 = 1.0f;
        }
        #endregion

        #region Transpose Matrix

        /// <summary>
        /// Transpose a matrix.
        /// </summary>
        /// <param name="matrix">The matrix to transpose.</param>
        /// <param name="result">The result of the operation.</param>
        public static void Transpose(ref Matrix44F matrix, out Matrix44F result)
        {
            // Copies all sixteen entries into locals before writing, so matrix and result may be
            // the same variable.
            float m11_ = matrix.m11,
                m12_ = matrix.m12,
                m13_ = matrix.m13,
                m14_ = matrix.m14,

                m21_ = matrix.m21,
                m22_ = matrix.m22,
                m23_ = matrix.m23,
                m24_ = matrix.m24,

                m31_ = matrix.m31,
                m32_ = matrix.m32,
                m33_ = matrix.m33,
                m34_ = matrix.m34,

                m41_ = matrix.m41,
                m42_ = matrix.m42,
                m43_ = matrix.m43,
                m44_ = matrix.m44;

            result.m11 = m11_;
            result.m12 = m21_;
            result.m13 = m31_;
            result.m14 = m41_;

            result.m21 = m12_;
            result.m22 = m22_;
            result.m23 = m32_;
            result.m24 = m42_;

            result.m31 = m13_;
            result.m32 = m23_;
            result.m33 = m33_;
            result.m34 = m43_;

            result.m41 = m14_;
            result.m42 = m24_;
            result.m43 = m34_;
            result.m44 = m44_;
        }

        /// <summary>
        /// Transposes this matrix in place.
        /// </summary>
        public void SelfTranspose()
        {
            // Swaps the six pairs above and below the diagonal; the diagonal stays. Transposing a
            // pure rotation inverts it. A translation in row 4 moves into column 4.
            float tmp;

            tmp = m12; m12 = m21; m21 = tmp;
            tmp = m13; m13 = m31; m31 = tmp;
            tmp = m14; m14 = m41; m41 = tmp;

            tmp = m23; m23 = m32; m32 = tmp;
            tmp = m24; m24 = m42; m42 = tmp;

            tmp = m34; m34 = m43; m43 = tmp;
        }

        /// <summary>
        /// Transpose a matrix.
        /// </summary>
        /// <param name="matrix">The matrix to transpose.</param>
        /// <returns>The transpose matrix.</returns>
        public static Matrix44F Transpose(Matrix44F matrix)
        {
            Matrix44F result;
            result.m11 = matrix.m11;
            result.m21 = matrix.m12;
            result.m31 = matrix.m13;
            result.m41 = matrix.m14;

            result.m12 = matrix.m21;
            result.m22 = matrix.m22;
            result.m32 = matrix.m23;
            result.m42 = matrix.m24;

            result.m13 = matrix.m31;
            result.m23 = matrix.m32;
            result.m33 = matrix.m33;
            result.m43 = matrix.m34;

            result.m14 = matrix.m41;
            result.m24 = matrix.m42;
            result.m34 = matrix.m43;
            result.m44 = matrix.m44;
            return result;
        }
        #endregion

        #region CreateWorld
        /// <summary>
        /// Rows are right, up, forward and position. Local +X, +Y and +Z map onto the first three
        /// rows, and the local origin onto position. Right is up × forward. up need not be unit
        /// length or perpendicular to forward, but must not be parallel to it. Example: forward (0,
        /// 0, 1) and up (0, 1, 0) give the identity rotation.
        /// </summary>
        public static void CreateWorld(ref Vec3DF position, ref Vec3DF forward, ref Vec3DF up, out Matrix44F result)
        {
            Vec3DF newForward = forward.Normalize();
            Vec3DF newRight;
            Vec3DF.Cross(ref up, ref newForward, out newRight);

            newRight.SelfNormalize();
            Vec3DF newUp;
            // Up is recomputed so the three rows are mutually perpendicular even when the given up
            // vector is tilted.
            Vec3DF.Cross(ref newForward, ref newRight, out newUp);
            newUp.SelfNormalize();

            result.m11 = newRight.x;
            result.m12 = newRight.y;
            result.m13 = newRight.z;
            result.m14 = 0.0f;

            result.m21 = newUp.x;
            result.m22 = newUp.y;
            result.m23 = newUp.z;
            result.m24 = 0.0f;

            result.m31 = newForward.x;
            result.m32 = newForward.y;
            result.m33 = newForward.z;
            result.m34 = 0.0f;

            result.m41 = position.x;
            result.m42 = position.y;
            result.m43 = position.z;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Same construction as the ref overload above; keep the two in step.
        /// </summary>
        public static Matrix44F CreateWorld(Vec3DF position, Vec3DF forward, Vec3DF up)
        {
            Vec3DF newForward = forward.Normalize();
            Vec3DF newRight;
            Vec3DF.Cross(ref up, ref newForward, out newRight);

            newRight.SelfNormalize();
            Vec3DF newUp;
            Vec3DF.Cross(ref newForward, ref newRight, out newUp);
            newUp.SelfNormalize();

            Matrix44F result;
            result.m11 = newRight.x;
            result.m12 = newRight.y;
            result.m13 = newRight.z;
            result.m14 = 0.0f;

            result.m21 = newUp.x;
            result.m22 = newUp.y;
            result.m23 = newUp.z;
            result.m24 = 0.0f;

            result.m31 = newForward.x;
            result.m32 = newForward.y;
            result.m33 = newForward.z;
            result.m34 = 0.0f;

            result.m41 = position.x;
            result.m42 = position.y;
            result.m43 = position.z;
            result.m44 = 1.0f;

            return result;
        }
        #endregion

        #region Translation

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="x">X translation value.</param>
        /// <param name="y">Y translation value.</param>
        /// <param name="z">Z translation value.</param>
        /// <param name="result">A translation matrix.</param>
        public static void CreateTranslation(float x, float y, float z, out Matrix44F result)
        {
            result.m11 = 1.0f;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 1.0f;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f;
            result.m34 = 0.0f;

            result.m41 = x;
            result.m42 = y;
            result.m43 = z;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="x">X translation value.</param>
        /// <param name="y">Y translation value.</param>
        /// <param name="z">Z translation value.</param>
        /// <returns>A translation matrix.</returns>
        public static Matrix44F CreateTranslation(float x, float y, float z)
        {
            Matrix44F result;
            result.m11 = 1.0f;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 1.0f;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f;
            result.m34 = 0.0f;

            result.m41 = x;
            result.m42 = y;
            result.m43 = z;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="position">The amounts by which to move on the x, y, and z axes.</param>
        /// <param name="result">The translation matrix.</param>
        public static void CreateTranslation(ref Vec3DF position, out Matrix44F result)
        {
            result.m11 = 1.0f;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 1.0f;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f;
            result.m34 = 0.0f;

            result.m41 = position.x;
            result.m42 = position.y;
            result.m43 = position.z;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a translation matrix.
        /// </summary>
        /// <param name="position">The amounts by which to move on the x, y, and z axes.</param>
        /// <returns>The translation matrix.</returns>
        public static Matrix44F CreateTranslation(Vec3DF position)
        {
            Matrix44F result;
            result.m11 = 1.0f;
            result.m12 = 0.0f;
            result.m13 = 0.0f;
            result.m14 = 0.0f;

            result.m21 = 0.0f;
            result.m22 = 1.0f;
            result.m23 = 0.0f;
            result.m24 = 0.0f;

            result.m31 = 0.0f;
            result.m32 = 0.0f;
            result.m33 = 1.0f;
            result.m34 = 0.0f;

            result.m41 = position.x;
            result.m42 = position.y;
            result.m43 = position.z;
            result.m44 = 1.0f;
            return result;
        }
        #endregion

        #region CreateLookAt

        /// <summary>
        /// Creates a look-at matrix for a left-handed coodinate system.
        /// </summary>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraTarget">The target towards which the camera is pointing.</param>
        /// <param name="cameraUpVector">The direction that is "up" from the camera's point of view.</param>
        /// <param name="result">A look-at matrix for a left-handed coordinate system.</param>
        public static void CreateLookAt(ref Vec3DF cameraPosition, ref Vec3DF cameraTarget, ref Vec3DF cameraUpVector, out Matrix44F result)
        {
            // vector is the view direction. vector2 is the right axis, up × forward, the same
            // handedness as CreateWorld. vector3 is the recomputed up axis, forward × right.
            // cameraTarget must differ from cameraPosition, and cameraUpVector must not be
            // parallel to the view direction, or a cross product is zero.
            Vec3DF vector, vector2, vector3;
            Vec3DF.Subtract(ref cameraTarget, ref cameraPosition, out vector);
            vector.SelfNormalize();
            Vec3DF.Cross(ref cameraUpVector, ref vector, out vector2);
            vector2.SelfNormalize();
            Vec3DF.Cross(ref vector, ref vector2, out vector3);
            vector3.SelfNormalize();

            // The axes are written as columns, the transpose of a world orientation. For an
            // orthonormal basis the transpose is the inverse, so this turns world directions into
            // camera space.
            result.m11 = vector2.x;
            result.m12 = vector3.x;
            result.m13 = vector.x;
            result.m14 = 0.0f;
            result.m21 = vector2.y;
            result.m22 = vector3.y;
            result.m23 = vector.y;
            result.m24 = 0.0f;
            result.m31 = vector2.z;
            result.m32 = vector3.z;
            result.m33 = vector.z;
            result.m34 = 0.0f;
            // The translation is minus the camera position expressed in the new axes, so the
            // camera itself maps to the origin. Example: camera (0, 0, -5), target at the origin,
            // up (0, 1, 0). The axes are the unit axes and m43 = 5, so the origin lands at view z
            // = 5, in front of the camera.
            result.m41 = -Vec3DF.Dot(ref vector2, ref cameraPosition);
            result.m42 = -Vec3DF.Dot(ref vector3, ref cameraPosition);
            result.m43 = -Vec3DF.Dot(ref vector, ref cameraPosition);
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a look-at matrix for a left-handed coordinate system.
        /// </summary>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraTarget">The target towards which the camera is pointing.</param>
        /// <param name="cameraUpVector">The direction that is "up" from the camera's point of view.</param>
        /// <returns>A look-at matrix for a left-handed coordinate system.</returns>
        public static Matrix44F CreateLookAt(Vec3DF cameraPosition, Vec3DF cameraTarget, Vec3DF cameraUpVector)
        {
            // Same construction as the ref overload above; keep the two in step.
            Matrix44F result;
            Vec3DF vector, vector2, vector3;

            Vec3DF.Subtract(ref cameraTarget, ref cameraPosition, out vector);

            vector.SelfNormalize();
            Vec3DF.Cross(ref cameraUpVector, ref vector, out vector2);

            vector2.SelfNormalize();
            Vec3DF.Cross(ref vector, ref vector2, out vector3);

            vector3.SelfNormalize();

            result.m11 = vector2.x;
            result.m12 = vector3.x;
            result.m13 = vector.x;
            result.m14 = 0.0f;
            result.m21 = vector2.y;
            result.m22 = vector3.y;
            result.m23 = vector.y;
            result.m24 = 0.0f;
            result.m31 = vector2.z;
            result.m32 = vector3.z;
            result.m33 = vector.z;
            result.m34 = 0.0f;
            result.m41 = -Vec3DF.Dot(ref vector2, ref cameraPosition);
            result.m42 = -Vec3DF.Dot(ref vector3, ref cameraPosition);
            result.m43 = -Vec3DF.Dot(ref vector, ref cameraPosition);
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Builds the same three axes as CreateLookAt but stores them as rows, with no translation.
        /// The result turns an object's local +Z toward the target instead of moving the world into
        /// camera space. Combine it with a translation to place the object.
        /// </summary>
        public static void CreateObjectLookAt(ref Vec3DF cameraPosition, ref Vec3DF cameraTarget, ref Vec3DF cameraUpVector,
                                       out Matrix44F result)
        {
            Vec3DF vector, vector2, vector3;
            Vec3DF.Subtract(ref cameraTarget, ref cameraPosition, out vector);
            vector.SelfNormalize();
            Vec3DF.Cross(ref cameraUpVector, ref vector, out vector2);
            vector2.SelfNormalize();
            Vec3DF.Cross(ref vector, ref vector2, out vector3);
            vector3.SelfNormalize();

            result.m11 = vector2.x;
            result.m12 = vector2.y;
            result.m13 = vector2.z;
            result.m14 = 0.0f;
            result.m21 = vector3.x;
            result.m22 = vector3.y;
            result.m23 = vector3.z;
            result.m24 = 0.0f;
            result.m31 = vector.x;
            result.m32 = vector.y;
            result.m33 = vector.z;
            result.m34 = 0.0f;
            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a look-at matrix for a left-handed coordinate system.
        /// </summary>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraTarget">The target towards which the camera is pointing.</param>
        /// <param name="cameraUpVector">The direction that is "up" from the camera's point of view.</param>
        /// <returns>A look-at matrix for a left-handed coordinate system.</returns>
        public static Matrix44F CreateObjectLookAt(Vec3DF cameraPosition, Vec3DF cameraTarget, Vec3DF cameraUpVector)
        {
            // Same construction as the ref overload above; keep the two in step.
            Matrix44F result;
            Vec3DF vector, vector2, vector3;

            Vec3DF.Subtract(ref cameraTarget, ref cameraPosition, out vector);

            vector.SelfNormalize();
            Vec3DF.Cross(ref cameraUpVector, ref vector, out vector2);

            vector2.SelfNormalize();
            Vec3DF.Cross(ref vector, ref vector2, out vector3);

            vector3.SelfNormalize();
            result.m11 = vector2.x;
            result.m12 = vector2.y;
            result.m13 = vector2.z;
            result.m14 = 0.0f;
            result.m21 = vector3.x;
            result.m22 = vector3.y;
            result.m23 = vector3.z;
            result.m24 = 0.0f;
            result.m31 = vector.x;
            result.m32 = vector.y;
            result.m33 = vector.z;
            result.m34 = 0.0f;
            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }
        #endregion

        #region CreateFromAxisAngle

        /// <summary>
        /// Builds a rotation matrix for a rotation around an arbitrary axis.
        /// </summary>
        /// <param name="axis">The axis around which to rotate.</param>
        /// <param name="angle">The angle, in radians, to rotate around the given axis.</param>
        /// <param name="result">The resulting rotation matrix.</param>
        public static void CreateFromAxisAngle(ref Vec3DF axis, float angle, out Matrix44F result)
        {
            // axis is used as given and must be unit length. Each diagonal entry is cos + (1 -
            // cos) * axis_i², which gives 1 along the axis only for a unit axis. Example: axis (0,
            // 0, 1) gives m11 = m22 = cos, m12 = sin and m21 = -sin, the same as CreateRotationZ.
            float x = axis.x;
            float y = axis.y;
            float z = axis.z;
            float sin = (float)System.Math.Sin(angle);
            float cos = (float)System.Math.Cos(angle);
            float xx = x * x;
            float yy = y * y;
            float zz = z * z;
            float xy = x * y;
            float xz = x * z;
            float yz = y * z;

            result.m11 = xx + (cos * (1.0f - xx));
            result.m12 = (xy - (cos * xy)) + (sin * z);
            result.m13 = (xz - (cos * xz)) - (sin * y);
            result.m14 = 0.0f;
            result.m21 = (xy - (cos * xy)) - (sin * z);
            result.m22 = yy + (cos * (1.0f - yy));
            result.m23 = (yz - (cos * yz)) + (sin * x);
            result.m24 = 0.0f;
            result.m31 = (xz - (cos * xz)) + (sin * y);
            result.m32 = (yz - (cos * yz)) - (sin * x);
            result.m33 = zz + (cos * (1.0f - zz));
            result.m34 = 0.0f;
            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
        }
        /// <summary>
        /// Builds a rotation matrix for a rotation around an arbitrary axis.
        /// </summary>
        /// <param name="axis">The axis around which to rotate.</param>
        /// <param name="angle">The angle, in radians, to rotate around the given axis.</param>
        /// <returns>The resulting rotation matrix.</returns>
        public static Matrix44F CreateFromAxisAngle(Vec3DF axis, float angle)
        {
            // Same as the ref overload above; keep the two in step.
            float x = axis.x;
            float y = axis.y;
            float z = axis.z;
            float sin = (float)System.Math.Sin((double)angle);
            float cos = (float)System.Math.Cos((double)angle);
            float xx = x * x;
            float yy = y * y;
            float zz = z * z;
            float xy = x * y;
            float xz = x * z;
            float yz = y * z;
            Matrix44F result;

            result.m11 = xx + (cos * (1.0f - xx));
            result.m12 = (xy - (cos * xy)) + (sin * z);
            result.m13 = (xz - (cos * xz)) - (sin * y);
            result.m14 = 0.0f;
            result.m21 = (xy - (cos * xy)) - (sin * z);
            result.m22 = yy + (cos * (1.0f - yy));
            result.m23 = (yz - (cos * yz)) + (sin * x);
            result.m24 = 0.0f;
            result.m31 = (xz - (cos * xz)) + (sin * y);
            result.m32 = (yz - (cos * yz)) - (sin * x);
            result.m33 = zz + (cos * (1.0f - zz));
            result.m34 = 0.0f;
            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
            result.m44 = 1.0f;
            return result;
        }
        #endregion

        #region Transform

        #region Vec3DF

        #region Transform Position

        /// <summary>
        /// Transform a Position by the given Matrix.
        /// </summary>
        /// <param name="matrix">The desired transform matrix.</param>
        /// <param name="position">The position to transform.</param>
        /// <param name="result">The product vector after transform.</param>
        public static void Transform(ref Matrix44F matrix, ref Vec3DF position, out Vec3DF result)
        {
            // Same as operator * for Vec3DF: row vector with w = 1, translation from row 4, column
            // 4 ignored.
            float x_ = position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41;
            float y_ = position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42;
            float z_ = position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43;

            // Components go to locals first, so position and result may be the same variable.
            result.x = x_;
            result.y = y_;
            result.z = z_;
        }

        /// <summary>
        /// Transform a Position by the given Matrix.
        /// </summary>
        /// <param name="matrix">The desired transform matrix.</param>
        /// <param name="position">The position to transform.</param>
        /// <returns>The product vector after transform.</returns>
        public static Vec3DF Transform(Matrix44F matrix, Vec3DF position)
        {
            Vec3DF result;
            float x_ = position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41;
            float y_ = position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42;
            float z_ = position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43;

            result.x = x_;
            result.y = y_;
            result.z = z_;
            return result;
        }
        #endregion

        #region Transform Normals

        /// <summary>
        /// Transform a normal by the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix to use as the normal transform.</param>
        /// <param name="normal">The normal vector to be transformed.</param>
        /// <param name="result">The normal vector following transformed.</param>
        public static void TransformNormal(ref Matrix44F matrix, ref Vec3DF normal, out Vec3DF result)
        {
            // Upper 3x3 only, as if w = 0, so a translation never moves a direction. The result is
            // not renormalized: under CreateScale(2) a unit normal comes out with length 2. For
            // non-uniform scale, the inverse transpose keeps normals perpendicular to surfaces.
            float _x = (((normal.x * matrix.m11) + (normal.y * matrix.m21)) + (normal.z * matrix.m31));
            float _y = (((normal.x * matrix.m12) + (normal.y * matrix.m22)) + (normal.z * matrix.m32));
            float _z = (((normal.x * matrix.m13) + (normal.y * matrix.m23)) + (normal.z * matrix.m33));
            // Components go to locals first, so normal and result may be the same variable.
            result.x = _x;
            result.y = _y;
            result.z = _z;
        }

        /// <summary>
        /// Transform a normal by the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix to use as the normal transform.</param>
        /// <param name="normal">The normal vector to be transformed.</param>
        /// <returns>The normal vector following transformed.</returns>
        public static Vec3DF TransformNormal(Matrix44F matrix, Vec3DF normal)
        {
            Vec3DF result = new Vec3DF();
            float _x = (((normal.x * matrix.m11) + (normal.y * matrix.m21)) + (normal.z * matrix.m31));
            float _y = (((normal.x * matrix.m12) + (normal.y * matrix.m22)) + (normal.z * matrix.m32));
            float _z = (((normal.x * matrix.m13) + (normal.y * matrix.m23)) + (normal.z * matrix.m33));
            result.x = _x;
            result.y = _y;
            result.z = _z;
            return result;
        }
        #endregion

        #endregion

        #region Vec3DD

        #region Transform Position

        /// <summary>
        /// Transform a Position by the given Matrix.
        /// </summary>
        /// <param name="matrix">The desired transform matrix.</param>
        /// <param name="position">The position to transform.</param>
        /// <param name="result">The product vector after transform.</param>
        public static void Transform(ref Matrix44F matrix, ref Vec3DD position, out Vec3DD result)
        {
            // Same as the Vec3DF version with float entries widened to double. Locals keep
            // position and result safe to share a variable.
            double x_ = (position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41);
            double y_ = (position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42);
            double z_ = (position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43);

            result.x = x_;
            result.y = y_;
            result.z = z_;
        }

        /// <summary>
        /// Transform a Position by the given Matrix.
        /// </summary>
        /// <param name="matrix">The desired transform matrix.</param>
        /// <param name="position">The position to transform.</param>
        /// <returns>The product vector after transform.</returns>
        public static Vec3DD Transform(Matrix44F matrix, Vec3DD position)
        {
            Vec3DD result;
            double x_ = (position.x * matrix.m11 + position.y * matrix.m21 + position.z * matrix.m31 + matrix.m41);
            double y_ = (position.x * matrix.m12 + position.y * matrix.m22 + position.z * matrix.m32 + matrix.m42);
            double z_ = (position.x * matrix.m13 + position.y * matrix.m23 + position.z * matrix.m33 + matrix.m43);

            result.x = x_;
            result.y = y_;
            result.z = z_;
            return result;
        }
        #endregion

        #region Transform Normals

        /// <summary>
        /// Transform a normal by the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix to use as the normal transform.</param>
        /// <param name="normal">The normal vector to be transformed.</param>
        /// <param name="result">The normal vector following transformed.</param>
        public static void TransformNormal(ref Matrix44F matrix, ref Vec3DD normal, out Vec3DD result)
        {
            // Same as the Vec3DF version, widened to double. Locals keep normal and result safe to
            // share a variable.
            double _x = (((normal.x * matrix.m11) + (normal.y * matrix.m21)) + (normal.z * matrix.m31));
            double _y = (((normal.x * matrix.m12) + (normal.y * matrix.m22)) + (normal.z * matrix.m32));
            double _z = (((normal.x * matrix.m13) + (normal.y * matrix.m23)) + (normal.z * matrix.m33));
            result.x = _x;
            result.y = _y;
            result.z = _z;
        }

        /// <summary>
        /// Transform a normal by the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix to use as the normal transform.</param>
        /// <param name="normal">The normal vector to be transformed.</param>
        /// <returns>The normal vector following transformed.</returns>
        public static Vec3DD TransformNormal(Matrix44F matrix, Vec3DD normal)
        {
            Vec3DD result = new Vec3DD();
            double _x = (((normal.x * matrix.m11) + (normal.y * matrix.m21)) + (normal.z * matrix.m31));
            double _y = (((normal.x * matrix.m12) + (normal.y * matrix.m22)) + (normal.z * matrix.m32));
            double _z = (((normal.x * matrix.m13) + (normal.y * matrix.m23)) + (normal.z * matrix.m33));
            result.x = _x;
            result.y = _y;
            result.z = _z;
            return result;
        }
        #endregion

        #region Project
        /// <summary>
        /// Project a vector from object space into screen space.
        /// </summary>
        /// <param name="matrix">The desired transform matrix.</param>
        /// <param name="v">The vector to project.</param>
        /// <param name="result">The vector in projected.</param>
        public static void Project(ref Matrix44F matrix, ref Vec3DF v, out Vec3DF result)
        {
            // Full four-component product with w = 1 coming in. Column 4 of the matrix yields v3,
            // the homogeneous w.
            float v0 = v.x * matrix.m11 + v.y * matrix.m21 + v.z * matrix.m31 + matrix.m41;
            float v1 = v.x * matrix.m12 + v.y * matrix.m22 + v.z * matrix.m32 + matrix.m42;
            float v2 = v.x * matrix.m13 + v.y * matrix.m23 + v.z * matrix.m33 + matrix.m43;
            float v3 = v.x * matrix.m14 + v.y * matrix.m24 + v.z * matrix.m34 + matrix.m44;
            // Perspective divide through the reciprocal. When v3 is 0, as for a point in the plane
            // of the eye under a perspective matrix, the components come out infinite or NaN
            // without an exception. Example with CreatePerspectiveFOV(pi/2, 1, 1, 101): (0, 0,
            // 101) gives w = 101 and z = 101 / 101 = 1. (1, 0, 1) gives x = 1 / 1 = 1, the right
            // edge at the near plane.
            v3 = 1.0f / v3;
            result = new Vec3DF(v0 * v3, v1 * v3, v2 * v3);
        }
        /// <summary>
        /// Project a vector from object space into screen space.
        /// </summary>
        /// <param name="matrix">The desired transform matrix.</param>
        /// <param name="v">The vector to project.</param>
        /// <returns>The vector in projected.</returns>
        public static Vec3DF Project(Matrix44F matrix, Vec3DF v)
        {
            // Same as the ref overload, including the divide by w.
            float v0 = v.x * matrix.m11 + v.y * matrix.m21 + v.z * matrix.m31 + matrix.m41;
            float v1 = v.x * matrix.m12 + v.y * matrix.m22 + v.z * matrix.m32 + matrix.m42;
            float v2 = v.x * matrix.m13 + v.y * matrix.m23 + v.z * matrix.m33 + matrix.m43;
            float v3 = v.x * matrix.m14 + v.y * matrix.m24 + v.z * matrix.m34 + matrix.m44;
            v3 = 1.0f / v3;
            return new Vec3DF(v0 * v3, v1 * v3, v2 * v3);
        }
        #endregion
        #endregion

        #endregion

        #region CreateBillboard

        /// <summary>
        /// Creates a spherical billboard that rotates around a specified object position.
        /// </summary>
        /// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraUpVector">The up vector of the camera.</param>
        /// <param name="cameraForwardVector">The forward vector of the camera.</param>
        /// <param name="result">Existing Matrix44F to overwrite with the result.</param>
        public static void CreateBillboard(
            ref Vec3DF objectPosition, ref Vec3DF cameraPosition,
            ref Vec3DF cameraUpVector, System.Nullable<Vec3DF> cameraForwardVector,
            out Matrix44F result)
        {
            Vec3DF vector;
            // The facing direction points from camera to object. A squared length under 0.0001, a
            // distance under 0.01, is not normalized. The negated camera forward vector, or
            // Vec3DF.Forward, is used instead.
            Vec3DF.Subtract(ref objectPosition, ref cameraPosition, out vector);
            Vec3DF vector2,
            vector3;
            float num = vector.LengthSquared;
            if (num < 0.0001f)
            {
                vector = cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vec3DF.Forward;
            }
            else
            {
                Vec3DF.Multiply(ref vector, (1.0f / ((float)System.Math.Sqrt(num))), out vector);
            }
            // right = cameraUpVector × facing. cameraUpVector need not be unit length or
            // perpendicular to the facing direction. It must not be parallel to it, or the cross
            // product is zero.
            Vec3DF.Cross(ref cameraUpVector, ref vector, out vector3);
            vector3.SelfNormalize();
            // facing and right are unit length and perpendicular, so their cross product is
            // already unit length and is not normalized.
            Vec3DF.Cross(ref vector, ref vector3, out vector2);
            // Rows are right, up and facing, and row 4 is the object position. Example: camera at
            // the origin, object at (0, 0, 10), up (0, 1, 0). This gives facing (0, 0, 1), right
            // (1, 0, 0) and up (0, 1, 0), an identity rotation moved to (0, 0, 10).
            result.m11 = vector3.x;
            result.m12 = vector3.y;
            result.m13 = vector3.z;
            result.m14 = 0.0f;
            result.m21 = vector2.x;
            result.m22 = vector2.y;
            result.m23 = vector2.z;
            result.m24 = 0.0f;
            result.m31 = vector.x;
            result.m32 = vector.y;
            result.m33 = vector.z;
            result.m34 = 0.0f;
            result.m41 = objectPosition.x;
            result.m42 = objectPosition.y;
            result.m43 = objectPosition.z;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a spherical billboard that rotates around a specified object position.
        /// </summary>
        /// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="cameraUpVector">The up vector of the camera.</param>
        /// <param name="cameraForwardVector">The forward vector of the camera.</param>
        /// <returns>The created billboard.</returns>
        public static Matrix44F CreateBillboard(
            Vec3DF objectPosition, Vec3DF cameraPosition,
            Vec3DF cameraUpVector, System.Nullable<Vec3DF> cameraForwardVector)
        {
            // Same construction as the ref overload above; keep the two in step.
            Vec3DF vector;
            Vec3DF.Subtract(ref objectPosition, ref cameraPosition, out vector);
            Vec3DF vector2,
            vector3;
            float num = vector.LengthSquared;
            if (num < 0.0001f)
            {
                vector = cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vec3DF.Forward;
            }
            else
            {
                Vec3DF.Multiply(ref vector, (1.0f / ((float)System.Math.Sqrt(num))), out vector);
            }
            Vec3DF.Cross(ref cameraUpVector, ref vector, out vector3);
            vector3.SelfNormalize();
            Vec3DF.Cross(ref vector, ref vector3, out vector2);
            Matrix44F result;
            result.m11 = vector3.x;
            result.m12 = vector3.y;
            result.m13 = vector3.z;
            result.m14 = 0.0f;
            result.m21 = vector2.x;
            result.m22 = vector2.y;
            result.m23 = vector2.z;
            result.m24 = 0.0f;
            result.m31 = vector.x;
            result.m32 = vector.y;
            result.m33 = vector.z;
            result.m34 = 0.0f;
            result.m41 = objectPosition.x;
            result.m42 = objectPosition.y;
            result.m43 = objectPosition.z;
            result.m44 = 1.0f;
            return result;
        }

        /// <summary>
        /// Creates a cylindrical billboard that rotates around a specified axis.
        /// </summary>
        /// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="rotateAxis">Axis to rotate the billboard around.</param>
        /// <param name="cameraForwardVector">The forward vector of the camera.</param>
        /// <param name="objectForwardVector">Forward vector of the object.</param>
        /// <param name="result">Existing Matrix44F to overwrite with the result.</param>
        public static void CreateConstrainedBillboard(
            ref Vec3DF objectPosition, ref Vec3DF cameraPosition,
            ref Vec3DF rotateAxis, System.Nullable<Vec3DF> cameraForwardVector,
            System.Nullable<Vec3DF> objectForwardVector, out Matrix44F result)
        {
            Vec3DF facingDir, normObjectForwardVector;
            Vec3DF.Subtract(ref objectPosition, ref cameraPosition, out facingDir);
            Vec3DF xaxis, yaxis, zaxis;
            // Direction from camera to object. Below a squared length of 0.0001, a distance of
            // 0.01, it is too short to normalize. The negated camera forward vector is used
            // instead, or Vec3DF.Forward when none is given.
            float lengthsq = facingDir.LengthSquared;
            if (lengthsq < 0.0001f)
            {
                facingDir = cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vec3DF.Forward;
            }
            else
            {
                // Normalizes by multiplying with the reciprocal length: one square root and one
                // division serve all three components.
                Vec3DF.Multiply(ref facingDir, (1.0f / ((float)System.Math.Sqrt(lengthsq))), out facingDir);
            }
            // rotateAxis becomes row 2 as given, without normalization. The dot products below
            // treat it as a cosine, so it must be unit length.
            yaxis = rotateAxis;
            // 0.9982547 is the threshold on |cos| between the axis and the facing direction. Above
            // it the two are nearly parallel and their cross product is too short to give a stable
            // x axis, so another reference direction is chosen.
            if (System.Math.Abs(Vec3DF.Dot(ref rotateAxis, ref facingDir)) > 0.9982547f)
            {
                if (objectForwardVector.HasValue)
                {
                    // objectForwardVector is used as given. The same threshold test treats its dot
                    // product as a cosine, so it must be unit length.
                    normObjectForwardVector = objectForwardVector.Value;
                    if (System.Math.Abs(Vec3DF.Dot(ref rotateAxis, ref normObjectForwardVector)) > 0.9982547f)
                    {
                        // Last resort is Vec3DF.Forward, or Vec3DF.Right when the axis is itself
                        // nearly parallel to Forward. The inline sum is Dot(rotateAxis,
                        // Vec3DF.Forward).
                        normObjectForwardVector = System.Math.Abs(rotateAxis.x * Vec3DF.Forward.x + rotateAxis.y *
                            Vec3DF.Forward.y + rotateAxis.z * Vec3DF.Forward.z) > 0.9982547f ?
                            Vec3DF.Right : Vec3DF.Forward;
                    }
                }
                else
                {
                    normObjectForwardVector = System.Math.Abs(rotateAxis.x * Vec3DF.Forward.x + rotateAxis.y * Vec3DF.Forward.y +
                        rotateAxis.z * Vec3DF.Forward.z) > 0.9982547f ? Vec3DF.Right : Vec3DF.Forward;
                }
                // x = axis × reference, then z = x × axis, both normalized. For a unit axis, rows
                // 1 to 3 then form an orthonormal basis with row 2 fixed to the axis.
                Vec3DF.Cross(ref rotateAxis, ref normObjectForwardVector, out xaxis);
                xaxis.SelfNormalize();
                Vec3DF.Cross(ref xaxis, ref rotateAxis, out normObjectForwardVector);
                normObjectForwardVector.SelfNormalize();
            }
            else
            {
                // The billboard turns only about rotateAxis. x is perpendicular to both the axis
                // and the facing direction. z = x × axis is the facing direction projected onto
                // the plane normal to the axis, then normalized.
                Vec3DF.Cross(ref rotateAxis, ref facingDir, out xaxis);
                xaxis.SelfNormalize();
                Vec3DF.Cross(ref xaxis, ref yaxis, out normObjectForwardVector);
                normObjectForwardVector.SelfNormalize();
            }
            zaxis = normObjectForwardVector;
            result.m11 = xaxis.x;
            result.m12 = xaxis.y;
            result.m13 = xaxis.z;
            result.m14 = 0.0f;
            result.m21 = yaxis.x;
            result.m22 = yaxis.y;
            result.m23 = yaxis.z;
            result.m24 = 0.0f;
            result.m31 = zaxis.x;
            result.m32 = zaxis.y;
            result.m33 = zaxis.z;
            result.m34 = 0.0f;
            // Row 4 places the billboard at objectPosition; rows 1 to 3 only orient it.
            result.m41 = objectPosition.x;
            result.m42 = objectPosition.y;
            result.m43 = objectPosition.z;
            result.m44 = 1.0f;
        }

        /// <summary>
        /// Creates a cylindrical billboard that rotates around a specified axis.
        /// </summary>
        /// <param name="objectPosition">The position of the object around which the billboard will rotate.</param>
        /// <param name="cameraPosition">The position of the camera.</param>
        /// <param name="rotateAxis">Axis to rotate the billboard around.</param>
        /// <param name="cameraForwardVector">The forward vector of the camera.</param>
        /// <param name="objectForwardVector">Forward vector of the object.</param>
        /// <returns>The created billboard.</returns>
        public static Matrix44F CreateConstrainedBillboard(
            Vec3DF objectPosition, Vec3DF cameraPosition,
            Vec3DF rotateAxis, System.Nullable<Vec3DF> cameraForwardVector,
            System.Nullable<Vec3DF> objectForwardVector)
        {
            // Same construction as the ref overload above; keep the two in step when changing
            // either.
            Vec3DF facingDir, normObjectForwardVector;
            Vec3DF.Subtract(ref objectPosition, ref cameraPosition, out facingDir);
            Vec3DF xaxis, yaxis, zaxis;
            float lengthsq = facingDir.LengthSquared;
            if (lengthsq < 0.0001f)
            {
                facingDir = cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vec3DF.Forward;
            }
            else
            {
                Vec3DF.Multiply(ref facingDir, (1.0f / ((float)System.Math.Sqrt(lengthsq))), out facingDir);
            }
            yaxis = rotateAxis;
            if (System.Math.Abs(Vec3DF.Dot(ref rotateAxis, ref facingDir)) > 0.9982547f)
            {
                if (objectForwardVector.HasValue)
                {
                    normObjectForwardVector = objectForwardVector.Value;
                    if (System.Math.Abs(Vec3DF.Dot(ref rotateAxis, ref normObjectForwardVector)) > 0.9982547f)
                    {
                        normObjectForwardVector = System.Math.Abs(rotateAxis.x * Vec3DF.Forward.x + rotateAxis.y *
                            Vec3DF.Forward.y + rotateAxis.z * Vec3DF.Forward.z) > 0.9982547f ?
                            Vec3DF.Right : Vec3DF.Forward;
                    }
                }
                else
                {
                    normObjectForwardVector = System.Math.Abs(rotateAxis.x * Vec3DF.Forward.x + rotateAxis.y * Vec3DF.Forward.y +
                        rotateAxis.z * Vec3DF.Forward.z) > 0.9982547f ? Vec3DF.Right : Vec3DF.Forward;
                }
                Vec3DF.Cross(ref rotateAxis, ref normObjectForwardVector, out xaxis);
                xaxis.SelfNormalize();
                Vec3DF.Cross(ref xaxis, ref rotateAxis, out normObjectForwardVector);
                normObjectForwardVector.SelfNormalize();
            }
            else
            {
                Vec3DF.Cross(ref rotateAxis, ref facingDir, out xaxis);
                xaxis.SelfNormalize();
                Vec3DF.Cross(ref xaxis, ref yaxis, out normObjectForwardVector);
                normObjectForwardVector.SelfNormalize();
            }
            zaxis = normObjectForwardVector;
            Matrix44F result;
            result.m11 = xaxis.x;
            result.m12 = xaxis.y;
            result.m13 = xaxis.z;
            result.m14 = 0.0f;
            result.m21 = yaxis.x;
            result.m22 = yaxis.y;
            result.m23 = yaxis.z;
            result.m24 = 0.0f;
            result.m31 = zaxis.x;
            result.m32 = zaxis.y;
            result.m33 = zaxis.z;
            result.m34 = 0.0f;
            result.m41 = objectPosition.x;
            result.m42 = objectPosition.y;
            result.m43 = objectPosition.z;
            result.m44 = 1.0f;
            return result;
        }
        #endregion

        #region Invert

        /// <summary>
        /// Inverts a matrix.
        /// </summary>
        /// <param name="matrix">The matrix to invert.</param>
        /// <param name="result">The inverted matrix.</param>
        public static void Invert(ref Matrix44F matrix, out Matrix44F result)
        {
            // Inverse by cofactors. num1 to num6 are the six 2x2 minors of rows 3 and 4. num7 to
            // num10 are the signed cofactors of row 1. num11 is the reciprocal of the determinant,
            // expanded along row 1 from those cofactors. The row-1 cofactors go down the first
            // column of result, which is the transpose the adjugate needs.
            float num1 = matrix.m33 * matrix.m44 - matrix.m34 * matrix.m43;
            float num2 = matrix.m32 * matrix.m44 - matrix.m34 * matrix.m42;
            float num3 = matrix.m32 * matrix.m43 - matrix.m33 * matrix.m42;
            float num4 = matrix.m31 * matrix.m44 - matrix.m34 * matrix.m41;
            float num5 = matrix.m31 * matrix.m43 - matrix.m33 * matrix.m41;
            float num6 = matrix.m31 * matrix.m42 - matrix.m32 * matrix.m41;
            float num7 = (matrix.m22 * num1 - matrix.m23 * num2) + (matrix.m24 * num3);
            float num8 = -((matrix.m21 * num1 - matrix.m23 * num4) + (matrix.m24 * num5));
            float num9 = (matrix.m21 * num2 - matrix.m22 * num4) + (matrix.m24 * num6);
            float num10 = -((matrix.m21 * num3 - matrix.m22 * num5) + (matrix.m23 * num6));
            // A singular matrix has a determinant of 0. Float division then gives infinity and the
            // entries come out infinite or NaN, with no exception thrown. Check Determinant()
            // first when the input may be degenerate. Example: identity with m41 = 5 has
            // determinant 1 and inverts to identity with m41 = -5.
            float num11 = 1.0f / ((((matrix.m11 * num7) + (matrix.m12 * num8)) + (matrix.m13 * num9)) + (matrix.m14 * num10));
            // Entries of result are written while matrix is still being read (matrix.m11 is read
            // again further down), so matrix and result must be different variables.
            result.m11 = num7 * num11;
            result.m21 = num8 * num11;
            result.m31 = num9 * num11;
            result.m41 = num10 * num11;
            result.m12 = -((matrix.m12 * num1 - matrix.m13 * num2) + (matrix.m14 * num3)) * num11;
            result.m22 = ((matrix.m11 * num1 - matrix.m13 * num4) + (matrix.m14 * num5)) * num11;
            result.m32 = -((matrix.m11 * num2 - matrix.m12 * num4) + (matrix.m14 * num6)) * num11;
            result.m42 = ((matrix.m11 * num3 - matrix.m12 * num5) + (matrix.m13 * num6)) * num11;
            // num12 to num17 are the 2x2 minors of rows 2 and 4, used for the third column of the
            // result.
            float num12 = matrix.m23 * matrix.m44 - matrix.m24 * matrix.m43;
            float num13 = matrix.m22 * matrix.m44 - matrix.m24 * matrix.m42;
            float num14 = matrix.m22 * matrix.m43 - matrix.m23 * matrix.m42;
            float num15 = matrix.m21 * matrix.m44 - matrix.m24 * matrix.m41;
            float num16 = matrix.m21 * matrix.m43 - matrix.m23 * matrix.m41;
            float num17 = matrix.m21 * matrix.m42 - matrix.m22 * matrix.m41;
            result.m13 = ((matrix.m12 * num12 - matrix.m13 * num13) + (matrix.m14 * num14)) * num11;
            result.m23 = -((matrix.m11 * num12 - matrix.m13 * num15) + (matrix.m14 * num16)) * num11;
            result.m33 = ((matrix.m11 * num13 - matrix.m12 * num15) + (matrix.m14 * num17)) * num11;
            result.m43 = -((matrix.m11 * num14 - matrix.m12 * num16) + (matrix.m13 * num17)) * num11;
            // num18 to num23 are the 2x2 minors of rows 2 and 3, used for the fourth column of the
            // result.
            float num18 = matrix.m23 * matrix.m34 - matrix.m24 * matrix.m33;
            float num19 = matrix.m22 * matrix.m34 - matrix.m24 * matrix.m32;
            float num20 = matrix.m22 * matrix.m33 - matrix.m23 * matrix.m32;
            float num21 = matrix.m21 * matrix.m34 - matrix.m24 * matrix.m31;
            float num22 = matrix.m21 * matrix.m33 - matrix.m23 * matrix.m31;
            float num23 = matrix.m21 * matrix.m32 - matrix.m22 * matrix.m31;
            result.m14 = -((matrix.m12 * num18 - matrix.m13 * num19) + (matrix.m14 * num20)) * num11;
            result.m24 = ((matrix.m11 * num18 - matrix.m13 * num21) + (matrix.m14 * num22)) * num11;
            result.m34 = -((matrix.m11 * num19 - matrix.m12 * num21) + (matrix.m14 * num23)) * num11;
            result.m44 = ((matrix.m11 * num20 - matrix.m12 * num22) + (matrix.m13 * num23)) * num11;
        }

        /// <summary>
        /// Inverts the current matrix.
        /// </summary>
        /// <returns>The inverted matrix.</returns>
        public Matrix44F Invert()
        {
            Matrix44F result;
            // Same cofactor expansion as the static Invert, applied to this instance. This
            // instance is left unchanged and the inverse is returned. A zero determinant gives
            // infinite or NaN entries here as well.
            float num1 = m33 * m44 - m34 * m43;
            float num2 = m32 * m44 - m34 * m42;
            float num3 = m32 * m43 - m33 * m42;
            float num4 = m31 * m44 - m34 * m41;
            float num5 = m31 * m43 - m33 * m41;
            float num6 = m31 * m42 - m32 * m41;
            float num7 = (m22 * num1 - m23 * num2) + (m24 * num3);
            float num8 = -((m21 * num1 - m23 * num4) + (m24 * num5));
            float num9 = (m21 * num2 - m22 * num4) + (m24 * num6);
            float num10 = -((m21 * num3 - m22 * num5) + (m23 * num6));
            float num11 = 1.0f / ((((m11 * num7) + (m12 * num8)) + (m13 * num9)) + (m14 * num10));
            result.m11 = num7 * num11;
            result.m21 = num8 * num11;
            result.m31 = num9 * num11;
            result.m41 = num10 * num11;
            result.m12 = -((m12 * num1 - m13 * num2) + (m14 * num3)) * num11;
            result.m22 = ((m11 * num1 - m13 * num4) + (m14 * num5)) * num11;
            result.m32 = -((m11 * num2 - m12 * num4) + (m14 * num6)) * num11;
            result.m42 = ((m11 * num3 - m12 * num5) + (m13 * num6)) * num11;
            float num12 = m23 * m44 - m24 * m43;
            float num13 = m22 * m44 - m24 * m42;
            float num14 = m22 * m43 - m23 * m42;
            float num15 = m21 * m44 - m24 * m41;
            float num16 = m21 * m43 - m23 * m41;
            float num17 = m21 * m42 - m22 * m41;
            result.m13 = ((m12 * num12 - m13 * num13) + (m14 * num14)) * num11;
            result.m23 = -((m11 * num12 - m13 * num15) + (m14 * num16)) * num11;
            result.m33 = ((m11 * num13 - m12 * num15) + (m14 * num17)) * num11;
            result.m43 = -((m11 * num14 - m12 * num16) + (m13 * num17)) * num11;
            float num18 = m23 * m34 - m24 * m33;
            float num19 = m22 * m34 - m24 * m32;
            float num20 = m22 * m33 - m23 * m32;
            float num21 = m21 * m34 - m24 * m31;
            float num22 = m21 * m33 - m23 * m31;
            float num23 = m21 * m32 - m22 * m31;
            result.m14 = -((m12 * num18 - m13 * num19) + (m14 * num20)) * num11;
            result.m24 = ((m11 * num18 - m13 * num21) + (m14 * num22)) * num11;
            result.m34 = -((m11 * num19 - m12 * num21) + (m14 * num23)) * num11;
            result.m44 = ((m11 * num20 - m12 * num22) + (m13 * num23)) * num11;
            return result;
        }
        #endregion

        #region GetDeterminant

        /// <summary>
        /// Calculate the determinant of the matrix
        /// </summary>
        /// <returns>Determinant value of the matrix</returns>
        public float Determinant()
        {
            // det1 to det6 are the same six minors of rows 3 and 4 that Invert calls num1 to num6.
            // The return value is the Laplace expansion along row 1 with alternating signs.
            // Example: CreateScale(2, 3, 4) gives 2 * 3 * 4 = 24. When column 4 is (0, 0, 0, 1), a
            // translation in row 4 leaves the value unchanged.
            float det1 = m33 * m44 - m34 * m43;
            float det2 = m32 * m44 - m34 * m42;
            float det3 = m32 * m43 - m33 * m42;
            float det4 = m31 * m44 - m34 * m41;
            float det5 = m31 * m43 - m33 * m41;
            float det6 = m31 * m42 - m32 * m41;

            return (m11 * (m22 * det1 - m23 * det2 + m24 * det3)) -
                (m12 * (m21 * det1 - m23 * det4 + m24 * det5)) +
                (m13 * (m21 * det2 - m22 * det4 + m24 * det6)) -
                (m14 * (m21 * det3 - m22 * det5 + m23 * det6));
        }
        #endregion

        #region GetRotation Matrix

        /// <summary>
        /// Gets the rotation component of the matrix.
        /// </summary>
        /// <param name="result">The rotation component of this instance.</param>
        public void GetRotation(out Matrix44F result)
        {
            // Copies the whole matrix and zeroes only the translation row. Any scale in the upper
            // 3x3, and column 4, stay. The result is a pure rotation only when the upper 3x3 has
            // unit, perpendicular rows.
            result = this;

            result.m41 = 0.0f;
            result.m42 = 0.0f;
            result.m43 = 0.0f;
        }

        /// <summary>
        /// Gets the translation component of the matrix.
        /// </summary>
        /// <param name="result">The translation component of this instance.</param>
        public void GetTranslation(out Matrix44F result)
        {
            // Identity with the translation row copied in; rotation and scale are dropped.
            result = Matrix44F.Identity;

            result.m41 = m41;
            result.m42 = m42;
            result.m43 = m43;
        }

        /// <summary>
        /// Gets the translation component of the matrix.
        /// </summary>
        /// <param name="result">The translation component of this instance.</param>
        public void GetTranslation(out Vec3DF result)
        {
            result.x = m41;
            result.y = m42;
            result.z = m43;
        }

        /// <summary>
        /// Gets the scale component of the matrix.
        /// </summary>
        /// <param name="result">The scale component of this instance.</param>
        public void GetScale(out Matrix44F result)
        {
            // Diagonal entries only, like the Scale property. On a rotated matrix these are not
            // the axis lengths.
            result = Matrix44F.Identity;

            result.m11 = m11;
            result.m22 = m22;
            result.m33 = m33;
        }

        /// <summary>
        /// Gets the scale component of the matrix.
        /// </summary>
        /// <param name="result">The scale component of this instance.</param>
        public void GetScale(out Vec3DF result)
        {
            result.x = m11;
            result.y = m22;
            result.z = m33;
        }
        #endregion

        #region CreateFrustum
        /// <summary>
        /// Build a matrix of this frustum
        /// </summary>
        /// <param name="left">Left vertical clipping plane</param>
        /// <param name="right">Right vertical clipping plane</param>
        /// <param name="bottom">Bottom horizontal clipping plane</param>
        /// <param name="top">Top horizontal clipping plane</param>
        /// <param name="nearval">Distance to the near clip plane</param>
        /// <param name="farval">Distance to the far clip plane</param>
        /// <param name="result">Frustum matrix</param>
        public static void CreateFrustum(float left, float right, float bottom, float top, float nearval, float farval, out Matrix44F result)
        {
            // right - left, top - bottom and farval - nearval must be nonzero. For a symmetric
            // frustum (left = -right, bottom = -top) the offset terms m31 and m32 are 0. Example:
            // left = -1, right = 1, nearval = 1 gives m11 = 1.
            float m11 = (2.0f * nearval) / (right - left);
            float m22 = (2.0f * nearval) / (top - bottom);
            float m31 = (right + left) / (right - left);
            float m32 = (top + bottom) / (top - bottom);
            float m33 = -(farval + nearval) / (farval - nearval);
            float m34 = -(2.0f * farval * nearval) / (farval - nearval);

            // Row-vector layout: local m34 goes to result.m43, and -1 to result.m34, so w is
            // -z.
            result.m11 = m11; result.m12 = 0.0f; result.m13 = 0.0f; result.m14 = 0.0f;
            result.m21 = 0.0f; result.m22 = m22; result.m23 = 0.0f; result.m24 = 0.0f;
            result.m31 = m31; result.m32 = m32; result.m33 = m33; result.m34 = -1.0f;
            result.m41 = 0.0f; result.m42 = 0.0f; result.m43 = m34; result.m44 = 0.0f;
        }
        /// <summary>
        /// Same as the out overload above; keep the two in step.
        /// </summary>
        public static Matrix44F CreateFrustum(float left, float right, float bottom, float top, float nearval, float farval)
        {
            float m11 = (2.0f * nearval) / (right - left);
            float m22 = (2.0f * nearval) / (top - bottom);
            float m31 = (right + left) / (right - left);
            float m32 = (top + bottom) / (top - bottom);
            float m33 = -(farval + nearval) / (farval - nearval);
            float m34 = -(2.0f * farval * nearval) / (farval - nearval);
            Matrix44F result;

            result.m11 = m11; result.m12 = 0.0f; result.m13 = 0.0f; result.m14 = 0.0f;
            result.m21 = 0.0f; result.m22 = m22; result.m23 = 0.0f; result.m24 = 0.0f;
            result.m31 = m31; result.m32 = m32; result.m33 = m33; result.m34 = -1.0f;
            result.m41 = 0.0f; result.m42 = 0.0f; result.m43 = m34; result.m44 = 0.0f;
            return result;
        }
        #endregion

        #region Equals
        /// <summary>
        /// Compares an instance with a given object instance.
        /// If given object instance is <see cref="SelmeTix.Matrix44F"/>, further comparison will be made.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>The comparison result.</returns>
        public override bool Equals(object obj)
        {
            // A boxed Matrix44F is unboxed into a copy and compared with the tolerance below. Any
            // other object goes to ValueType.Equals, which returns false for a different type or
            // null.
            if (obj is Matrix44F)
            {
                Matrix44F matrixObj = (Matrix44F)obj;
                return Equals(ref matrixObj);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Compares an instance with given instance.
        /// </summary>
        /// <param name="mat">The matrix to compare with.</param>
        /// <returns>The comparison result.</returns>
        public bool Equals(ref Matrix44F mat)
        {
            // Tolerance for the comparison of each entry
            const float range = 1e-7f;

            // Matrix:
            // m11 - m14
            if (System.Math.Abs(m11 - mat.m11) > range ||
                System.Math.Abs(m12 - mat.m12) > range ||
                System.Math.Abs(m13 - mat.m13) > range ||
                System.Math.Abs(m14 - mat.m14) > range ||
            // m21 - m24
                System.Math.Abs(m21 - mat.m21) > range ||
                System.Math.Abs(m22 - mat.m22) > range ||
                System.Math.Abs(m23 - mat.m23) > range ||
                System.Math.Abs(m24 - mat.m24) > range ||
            // m31 - m34
                System.Math.Abs(m31 - mat.m31) > range ||
                System.Math.Abs(m32 - mat.m32) > range ||
                System.Math.Abs(m33 - mat.m33) > range ||
                System.Math.Abs(m34 - mat.m34) > range ||
            // m41 - m44
                System.Math.Abs(m41 - mat.m41) > range ||
                System.Math.Abs(m42 - mat.m42) > range ||
                System.Math.Abs(m43 - mat.m43) > range ||
                System.Math.Abs(m44 - mat.m44) > range)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        /// <param name="mat1">The first instance.</param>
        /// <param name="mat2">The second instance.</param>
        /// <returns>The comparison result.</returns>
        public static bool operator ==(Matrix44F mat1, Matrix44F mat2)
        {
            // Tolerant comparison: each entry may differ by up to 1e-7. Near 1 the gap between
            // adjacent floats is about 1.19e-7, so entries of magnitude 1 or more must match
            // exactly, while smaller entries can pass with slight differences. Because of the
            // tolerance, a == b and b == c do not imply a == c.
            return mat1.Equals(ref mat2);
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        /// <param name="mat1">The first instance.</param>
        /// <param name="mat2">The second instance.</param>
        /// <returns>The comparison result.</returns>
        public static bool operator !=(Matrix44F mat1, Matrix44F mat2)
        {
            // Exact negation of ==, with the same tolerance.
            return !mat1.Equals(ref mat2);
        }
        #endregion

        #region CreateFromQuaternion

        public float ToAxisAngle(out Vec3DF axis)
        {
            // axis starts as UnitY so it holds a defined value on every early return. Only the
            // upper 3x3 is read, and it is expected to be a pure rotation. Scale changes the trace
            // and therefore the recovered angle.
            axis = Vec3DF.UnitY;
            int firstIndex, nextIndex, lastIndex;


            // The trace of a rotation is 1 + 2 cos(angle), so this line recovers cos(angle).
            // Example: CreateRotationZ(pi/2) has m11 = m22 = 0 to float precision and m33 = 1,
            // which gives cos = 0.
            float cos = (m11 + m22 + m33 - 1) * 0.5f;

            // Within 1e-7 of cos = 1 the rotation is taken as the identity: the angle is 0 and
            // axis stays UnitY.
            if (System.Math.Abs(cos - 1) <= 1e-7f)
                return 0.0f; // identity

            // Finds the largest diagonal entry. Diagonal entry i equals cos + (1 - cos) * axis_i²,
            // so this index has the largest axis component, and the vector built from it stays
            // farthest from zero.
            firstIndex = 0;
            if (m22 > this[firstIndex, firstIndex])
            {
                firstIndex = 1;
            }
            if (m33 > this[firstIndex, firstIndex])
            {
                firstIndex = 2;
            }

            // nextIndex and lastIndex cycle through the other two of 0, 1 and 2. For example,
            // firstIndex 2 gives 0 and 1. All three stay in range for the flat indexer.
            nextIndex = (firstIndex + 1) % 3;
            lastIndex = (nextIndex + 1) % 3;

            // All three values are proportional to axis_first times the axis. The diagonal term
            // gives 2(1 - cos) axis_first². Each symmetric sum of an off-diagonal pair gives 2(1 -
            // cos) axis_first axis_other. Normalizing removes the common factor.
            axis[firstIndex] = 2 * (this[firstIndex, firstIndex] - cos);
            axis[nextIndex] = this[nextIndex, firstIndex] + this[firstIndex, nextIndex];
            axis[lastIndex] = this[lastIndex, firstIndex] + this[firstIndex, lastIndex];
            axis.SelfNormalize();

            // The difference of one off-diagonal pair is the antisymmetric part of the rotation,
            // which carries the sine.
            float sin = this[nextIndex, lastIndex] - this[lastIndex, nextIndex];
            float angle = (float)System.Math.Atan2(0.5f * sin, cos * axis[firstIndex]);

            // A near-zero axis length here leaves no usable direction. The method then reports
            // UnitY with an angle of 0.
            if (axis.Length < 1e-7f)
            {
                axis.x = 0;
                axis.y = 1;
                axis.z = 0;

                return 0f;
            }

            return angle;
        }

        /// <summary>
        /// Expects a unit quaternion. The 1 - 2(...) diagonal terms hold only when x² + y² + z² +
        /// w² = 1; other lengths give a scaled, skewed matrix. The layout is for row vectors and
        /// agrees with CreateRotationZ. Example: (0, 0, sin 45°, cos 45°) gives m11 = 0, m12 = 1,
        /// m21 = -1 and m22 = 0, a quarter turn about Z.
        /// </summary>
        public static void CreateFromQuaternion(ref Quaternion quaternion, out Matrix44F result)
        {
            float x_ = quaternion.x * quaternion.x;
            float y_ = quaternion.y * quaternion.y;
            float z_ = quaternion.z * quaternion.z;
            float xy = quaternion.x * quaternion.y;
            float zw = quaternion.z * quaternion.w;
            float zx = quaternion.z * quaternion.x;
            float yw = quaternion.y * quaternion.w;
            float yz = quaternion.y * quaternion.z;
            float xw = quaternion.x * quaternion.w;

            result.m11 = 1 - 2 * (y_ + z_);
            result.m12 = 2 * (xy + zw);
            result.m13 = 2 * (zx - yw);
            result.m14 = 0;

            result.m21 = 2 * (xy - zw);
            result.m22 = 1 - 2 * (z_ + x_);
            result.m23 = 2 * (yz + xw);
            result.m24 = 0;

            result.m31 = 2 * (zx + yw);
            result.m32 = 2 * (yz - xw);
            result.m33 = 1 - 2 * (y_ + x_);
            result.m34 = 0;

            // Rotation only: row 4 and column 4 are those of the identity.
            result.m41 = 0;
            result.m42 = 0;
            result.m43 = 0;
            result.m44 = 1;
        }

        /// <summary>
        /// Same as the ref overload; keep the two in step.
        /// </summary>
        public static Matrix44F CreateFromQuaternion(Quaternion quaternion)
        {
            Matrix44F result;

            float x_ = quaternion.x * quaternion.x;
            float y_ = quaternion.y * quaternion.y;
            float z_ = quaternion.z * quaternion.z;
            float xy = quaternion.x * quaternion.y;
            float zw = quaternion.z * quaternion.w;
            float zx = quaternion.z * quaternion.x;
            float yw = quaternion.y * quaternion.w;
            float yz = quaternion.y * quaternion.z;
            float xw = quaternion.x * quaternion.w;

            result.m11 = 1 - 2 * (y_ + z_);
            result.m12 = 2 * (xy + zw);
            result.m13 = 2 * (zx - yw);
            result.m14 = 0;

            result.m21 = 2 * (xy - zw);
            result.m22 = 1 - 2 * (z_ + x_);
            result.m23 = 2 * (yz + xw);
            result.m24 = 0;

            result.m31 = 2 * (zx + yw);
            result.m32 = 2 * (yz - xw);
            result.m33 = 1 - 2 * (y_ + x_);
            result.m34 = 0;

            result.m41 = 0;
            result.m42 = 0;
            result.m43 = 0;
            result.m44 = 1;
            return result;
        }

        /// <summary>
        /// Create a matrix from the given yaw, pitch, and roll.
        /// </summary>
        /// <param name="yaw">The yaw angle, in radians, around the y-axis.</param>
        /// <param name="pitch">The pitch angle, in radians, around the x-axis.</param>
        /// <param name="roll">The roll angle, in radians, around the z-axis.</param>
        /// <param name="result">When the method completes, contains the newly created rotation matrix.</param>
        public static void CreateFromYawPitchRoll(float yaw, float pitch, float roll, out Matrix44F result)
        {
            // Goes through a quaternion, so the three angles combine in the order
            // Quaternion.CreateFromYawPitchRoll uses. The result is a pure rotation with no
            // translation.
            Quaternion quaternion;
            Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll, out quaternion);
            Matrix44F.CreateFromQuaternion(ref quaternion, out result);
        }

        /// <summary>
        /// Create a matrix from the given yaw, pitch, and roll.
        /// </summary>
        /// <param name="yaw">The yaw angle, in radians, around the y-axis.</param>
        /// <param name="pitch">The pitch angle, in radians, around the x-axis.</param>
        /// <param name="roll">The roll angle, in radians, around the z-axis.</param>
        /// <returns>The newly created rotation matrix.</returns>
        public static Matrix44F CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            Matrix44F result;
            Quaternion quaternion;
            Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll, out quaternion);
            Matrix44F.CreateFromQuaternion(ref quaternion, out result);
            return result;
        }
        #endregion

        #region Transform
        /// <summary>
        /// Returns value * CreateFromQuaternion(rotation): value's own transform acts first, then
        /// the rotation. rotation is used as given and should be unit length.
        /// </summary>
        public static void Transform(ref Matrix44F value, ref Quaternion rotation, out Matrix44F result)
        {
            // Doubling once here turns every product below into the 2xy, 2wz and similar terms of
            // the rotation matrix.
            float x2 = rotation.x + rotation.x;
            float y2 = rotation.y + rotation.y;
            float z2 = rotation.z + rotation.z;
            float wx = rotation.w * x2;
            float wy = rotation.w * y2;
            float wz = rotation.w * z2;
            float xx = rotation.x * x2;
            float xy = rotation.x * y2;
            float xz = rotation.x * z2;
            float yy = rotation.y * y2;
            float yz = rotation.y * z2;
            float zz = rotation.z * z2;
            // num1 to num9 are the 3x3 rotation, read column by column. num1, num2 and num3 are
            // its first column, the m11, m21 and m31 of CreateFromQuaternion.
            float num1 = 1.0f - yy - zz;
            float num2 = xy - wz;
            float num3 = xz + wy;
            float num4 = xy + wz;
            float num5 = 1.0f - xx - zz;
            float num6 = yz - wx;
            float num7 = xz - wy;
            float num8 = yz + wx;
            float num9 = 1.0f - xx - yy;
            float num10 = (value.m11 * num1 + value.m12 * num2 + value.m13 * num3);
            float num11 = (value.m11 * num4 + value.m12 * num5 + value.m13 * num6);
            float num12 = (value.m11 * num7 + value.m12 * num8 + value.m13 * num9);
            // Column 4 of value is copied unchanged, because the rotation's column 4 is (0, 0, 0,
            // 1).
            float num13 = value.m14;
            float num14 = (value.m21 * num1 + value.m22 * num2 + value.m23 * num3);
            float num15 = (value.m21 * num4 + value.m22 * num5 + value.m23 * num6);
            float num16 = (value.m21 * num7 + value.m22 * num8 + value.m23 * num9);
            float num17 = value.m24;
            float num18 = (value.m31 * num1 + value.m32 * num2 + value.m33 * num3);
            float num19 = (value.m31 * num4 + value.m32 * num5 + value.m33 * num6);
            float num20 = (value.m31 * num7 + value.m32 * num8 + value.m33 * num9);
            float num21 = value.m34;
            float num22 = (value.m41 * num1 + value.m42 * num2 + value.m43 * num3);
            float num23 = (value.m41 * num4 + value.m42 * num5 + value.m43 * num6);
            float num24 = (value.m41 * num7 + value.m42 * num8 + value.m43 * num9);
            float num25 = value.m44;
            // All sixteen results are computed before any write, so result may be the same
            // variable as value.
            result.m11 = num10;
            result.m12 = num11;
            result.m13 = num12;
            result.m14 = num13;
            result.m21 = num14;
            result.m22 = num15;
            result.m23 = num16;
            result.m24 = num17;
            result.m31 = num18;
            result.m32 = num19;
            result.m33 = num20;
            result.m34 = num21;
            result.m41 = num22;
            result.m42 = num23;
            result.m43 = num24;
            result.m44 = num25;
        }

        /// <summary>
        /// Same as the ref overload above; keep the two in step.
        /// </summary>
        public static Matrix44F Transform(Matrix44F value, Quaternion rotation)
        {
            float x2 = rotation.x + rotation.x;
            float y2 = rotation.y + rotation.y;
            float z2 = rotation.z + rotation.z;
            float wx = rotation.w * x2;
            float wy = rotation.w * y2;
            float wz = rotation.w * z2;
            float xx = rotation.x * x2;
            float xy = rotation.x * y2;
            float xz = rotation.x * z2;
            float yy = rotation.y * y2;
            float yz = rotation.y * z2;
            float zz = rotation.z * z2;
            float num1 = 1.0f - yy - zz;
            float num2 = xy - wz;
            float num3 = xz + wy;
            float num4 = xy + wz;
            float num5 = 1.0f - xx - zz;
            float num6 = yz - wx;
            float num7 = xz - wy;
            float num8 = yz + wx;
            float num9 = 1.0f - xx - yy;
            float num10 = (value.m11 * num1 + value.m12 * num2 + value.m13 * num3);
            float num11 = (value.m11 * num4 + value.m12 * num5 + value.m13 * num6);
            float num12 = (value.m11 * num7 + value.m12 * num8 + value.m13 * num9);
            float num13 = value.m14;
            float num14 = (value.m21 * num1 + value.m22 * num2 + value.m23 * num3);
            float num15 = (value.m21 * num4 + value.m22 * num5 + value.m23 * num6);
            float num16 = (value.m21 * num7 + value.m22 * num8 + value.m23 * num9);
            float num17 = value.m24;
            float num18 = (value.m31 * num1 + value.m32 * num2 + value.m33 * num3);
            float num19 = (value.m31 * num4 + value.m32 * num5 + value.m33 * num6);
            float num20 = (value.m31 * num7 + value.m32 * num8 + value.m33 * num9);
            float num21 = value.m34;
            float num22 = (value.m41 * num1 + value.m42 * num2 + value.m43 * num3);
            float num23 = (value.m41 * num4 + value.m42 * num5 + value.m43 * num6);
            float num24 = (value.m41 * num7 + value.m42 * num8 + value.m43 * num9);
            float num25 = value.m44;
            Matrix44F result;
            result.m11 = num10;
            result.m12 = num11;
            result.m13 = num12;
            result.m14 = num13;
            result.m21 = num14;
            result.m22 = num15;
            result.m23 = num16;
            result.m24 = num17;
            result.m31 = num18;
            result.m32 = num19;
            result.m33 = num20;
            result.m34 = num21;
            result.m41 = num22;
            result.m42 = num23;
            result.m43 = num24;
            result.m44 = num25;
            return result;
        }

        #endregion

        #endregion

        #endregion

        #endregion
        #region Equals and GetHashCode
        /// <summary>
        /// Builds a hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Equals uses a tolerance, so matrices that compare equal must share one hash code.
            return 0;
        }
        #endregion
        #region IEnumerable<float> Members

        /// <summary>
        /// Returns an enumerator that iterates through the matrix.
        /// </summary>
        /// <returns>An IEnumerator instance that can be used to iterate the individual elements of this matrix.</returns>
        public IEnumerator<float> GetEnumerator()
        {
            // Row-major order from m11 to m44, the same order as the flat index of this[row, col].
            // In a struct iterator, this is a copy taken when GetEnumerator is called, so an
            // enumerator already obtained does not see later changes to the matrix.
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

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through the matrix.
        /// </summary>
        /// <returns>An IEnumerator instance that can be used to iterate the individual elements of this matrix.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Forwards to the generic enumerator. Each float is boxed when read through this
            // non-generic interface.
            return GetEnumerator();
        }

        #endregion
    }
}
