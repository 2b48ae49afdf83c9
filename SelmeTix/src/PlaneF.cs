/*
 * Single-precision counterpart of PlaneD: a plane n·p + m_dist = 0 stored as a float normal and
 * offset, where the normal need not have unit length. The constructors, indexer, GetDistance,
 * Normalize, ray and line intersection and the two Transform overloads follow the same steps as
 * the double version. Transform accepts either a float or a double matrix. Project differs: it
 * scales by the squared normal length instead of building a normalized copy. All state sits in the
 * two public fields.
 */
using System;

namespace SelmeTix
{
    public struct PlaneF
    {
        public Vec3DF m_normal;
        public float m_dist;

        /// <summary>
        /// Index 3 maps to the offset and 0 to 2 to the normal components; anything else throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float this[int index] {
            get {
                switch (index) {
                    case 0: return this.m_normal.x;
                    case 1: return this.m_normal.y;
                    case 2: return this.m_normal.z;
                    case 3: return this.m_dist;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set {
                switch (index) {
                    case 0: this.m_normal.x = value; break;
                    case 1: this.m_normal.y = value; break;
                    case 2: this.m_normal.z = value; break;
                    case 3: this.m_dist = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public PlaneF(float a, float b, float c, float d)
        {
            this.m_normal = new Vec3DF(a, b, c);
            this.m_dist = d;
        }

        public PlaneF(Vec3DF normal, float dist)
        {
            this.m_normal = normal;
            this.m_dist = dist;
        }

        public PlaneF(ref Vec3DF normal, float dist)
        {
            this.m_normal = normal;
            this.m_dist = dist;
        }

        public PlaneF(ref Vec3DF a_v0, ref Vec3DF a_v1, ref Vec3DF a_v2)
        {
            // The normal is built from the edges leaving a_v1, normalized in place, and then used
            // to place a_v0 on the plane.
            this.m_normal = (a_v2 - a_v1) | (a_v0 - a_v1);
            this.m_normal.SelfNormalize();
            this.m_dist = -Vec3DF.Dot(ref this.m_normal, ref a_v0);
        }

        public PlaneF(Vec3DF a_normal, Vec3DF a_point)
        {
            this.m_normal = a_normal;
            // Normal (0,0,1) and point (1,1,3) give offset -3, the plane z = 3.
            this.m_dist = -Vec3DF.Dot(ref a_normal, ref a_point);
        }

        public PlaneF(ref Vec3DF a_normal, ref Vec3DF a_point)
        {
            this.m_normal = a_normal;
            this.m_dist = -Vec3DF.Dot(ref a_normal, ref a_point);
        }

        public float GetDistance(ref Vec3DF a_p)
        {
            // Signed, and equal to the true distance only for a unit normal. For plane z = 3, the
            // point (0,0,5) gives 2.
            return a_p.x * this.m_normal.x + a_p.y * this.m_normal.y + a_p.z * this.m_normal.z + this.m_dist;
        }

        public float GetDistance(Vec3DF a_p)
        {
            return a_p.x * this.m_normal.x + a_p.y * this.m_normal.y + a_p.z * this.m_normal.z + this.m_dist;
        }

        public PlaneF Normalize()
        {
            PlaneF result = default(PlaneF);
            // The length is computed in double by Math.Sqrt and narrowed to float. A zero length
            // skips the division and leaves the default all-zero plane.
            float r = (float)Math.Sqrt(this.m_normal.x * this.m_normal.x + this.m_normal.y * this.m_normal.y + this.m_normal.z * this.m_normal.z);
            if (r != 0)
            {
                result.m_normal.x = this.m_normal.x / r;
                result.m_normal.y = this.m_normal.y / r;
                result.m_normal.z = this.m_normal.z / r;
                result.m_dist = this.m_dist / r;
            }
            return result;
        }

        public float GetYFromXZ(float a_x, float a_z)
        {
            // Example: normal (0,1,0) with offset -2 gives y = 2 for any x and z.
            return (-a_x * this.m_normal.x - a_z * this.m_normal.z - this.m_dist) / this.m_normal.y;
        }

        public bool IntersectRay(ref Vec3DF a_pos, ref Vec3DF a_dir, ref Vec3DF a_res, float threshold)
        {
            float num = this.m_normal.x * a_dir.x + this.m_normal.y * a_dir.y + this.m_normal.z * a_dir.z;
            float num2 = this.GetDistance(ref a_pos);
            // An origin in front of the plane with the direction pointing away, or behind it with
            // the direction pointing further back, cannot reach the plane.
            if ((num2 > 0 && num > threshold) || (num2 < 0 && num < -threshold))
            {
                return false;
            }
            // Near-parallel directions fail here, which also keeps the division below from using a
            // tiny num.
            if (Math.Abs(num) <= threshold)
            {
                return false;
            }
            // The parameter along a_dir at which the equation reaches zero. It is never negative
            // once the side test has passed.
            float num3 = -(this.m_normal.x * a_pos.x + this.m_normal.y * a_pos.y + this.m_normal.z * a_pos.z + this.m_dist) / num;
            a_res = a_pos + a_dir * num3;
            return true;
        }

        public bool IntersectRay(ref Vec3DF a_pos, ref Vec3DF a_dir, ref Vec3DF a_res)
        {
            return this.IntersectRay(ref a_pos, ref a_dir, ref a_res, 0.0001f);
        }

        public bool IntersectLine(ref Vec3DF a_pos, ref Vec3DF a_dir, ref Vec3DF a_res, float threshold)
        {
            float num = this.m_normal.x * a_dir.x + this.m_normal.y * a_dir.y + this.m_normal.z * a_dir.z;
            // With no side test the parameter can be negative, so the line is treated as infinite
            // in both directions.
            if (Math.Abs(num) <= threshold)
            {
                return false;
            }
            float num2 = -(this.m_normal.x * a_pos.x + this.m_normal.y * a_pos.y + this.m_normal.z * a_pos.z + this.m_dist) / num;
            a_res = a_pos + a_dir * num2;
            return true;
        }

        public bool IntersectLine(ref Vec3DF a_pos, ref Vec3DF a_dir, ref Vec3DF a_res)
        {
            return this.IntersectLine(ref a_pos, ref a_dir, ref a_res, 0.0001f);
        }

        public void Transform(ref Matrix44F mat)
        {
            // Taking a point on the plane (valid for a unit normal), the normal is moved with
            // TransformNormal and the point with the matrix. The offset is then recomputed so the
            // moved point lies on the new plane.
            Vec3DF vec3DF = -this.m_dist * this.m_normal;
            Matrix44F.TransformNormal(ref mat, ref this.m_normal, out Vec3DF vec3DF2);
            Vec3DF vec3DF3 = vec3DF * mat;
            this.m_dist = -Vec3DF.Dot(ref vec3DF3, ref vec3DF2);
            this.m_normal = vec3DF2;
        }

        public void Transform(ref Matrix44D mat)
        {
            Vec3DF vec3DF = -this.m_dist * this.m_normal;
            Matrix44D.TransformNormal(ref mat, ref this.m_normal, out Vec3DF vec3DF2);
            Vec3DF vec3DF3 = vec3DF * mat;
            this.m_dist = -Vec3DF.Dot(ref vec3DF3, ref vec3DF2);
            this.m_normal = vec3DF2;
        }

        /// <summary>
        /// Moves p along the normal by its signed distance onto the plane.
        /// </summary>
        public Vec3DF Project(ref Vec3DF p)
        {
            // Dividing by the squared length gives the same result as a normalized plane. Normal
            // (0,2,0), offset -4 and p (5,3,1) give 2 / 4 = 0.5, so p becomes (5,2,1). A zero
            // normal yields 0/0, which is NaN.
            return p - this.m_normal * (this.GetDistance(ref p) / Vec3DF.Dot(ref this.m_normal, ref this.m_normal));
        }
    }
}
