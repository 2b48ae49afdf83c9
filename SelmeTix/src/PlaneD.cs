/*
 * Describes a plane in double precision by the equation n·p + m_dist = 0, where n is m_normal; the
 * struct does not keep n at unit length. Constructors build a plane from four coefficients, from a
 * normal and an offset, from a normal and a point, or from three points. GetDistance evaluates the
 * equation at a point, and the intersection, projection and transform methods build on that value.
 * Results are true distances only after Normalize, which returns a scaled copy and leaves this
 * plane unchanged.
 */
using System;

namespace SelmeTix
{
    public struct PlaneD
    {
        public Vec3DD m_normal;
        public double m_dist;

        /// <summary>
        /// Indices 0 to 2 read or write the normal's x, y and z, and index 3 the offset, matching
        /// a, b, c, d of the four-number constructor; any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public double this[int index] {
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

        public PlaneD(double a, double b, double c, double d)
        {
            this.m_normal = new Vec3DD(a, b, c);
            this.m_dist = d;
        }

        public PlaneD(Vec3DD normal, double dist)
        {
            this.m_normal = normal;
            this.m_dist = dist;
        }

        public PlaneD(ref Vec3DD normal, double dist)
        {
            this.m_normal = normal;
            this.m_dist = dist;
        }

        public PlaneD(ref Vec3DD a_v0, ref Vec3DD a_v1, ref Vec3DD a_v2)
        {
            // The normal comes from the two edges running from a_v1 to a_v2 and from a_v1 to a_v0,
            // passed through SelfNormalize.
            this.m_normal = (a_v2 - a_v1) | (a_v0 - a_v1);
            this.m_normal.SelfNormalize();
            // The offset is chosen so that a_v0 yields a GetDistance of zero.
            this.m_dist = -Vec3DD.Dot(ref this.m_normal, ref a_v0);
        }

        public PlaneD(Vec3DD a_normal, Vec3DD a_point)
        {
            this.m_normal = a_normal;
            // For normal (0,1,0) and point (0,2,0) the offset is -2, which is the plane y = 2.
            this.m_dist = -Vec3DD.Dot(ref a_normal, ref a_point);
        }

        public PlaneD(ref Vec3DD a_normal, ref Vec3DD a_point)
        {
            this.m_normal = a_normal;
            this.m_dist = -Vec3DD.Dot(ref a_normal, ref a_point);
        }

        /// <summary>
        /// The result is positive on the side the normal points to and zero on the plane. For
        /// normal (0,1,0), offset -2 and point (5,3,1) it gives 1.
        /// </summary>
        public double GetDistance(ref Vec3DD a_p)
        {
            return a_p.x * this.m_normal.x + a_p.y * this.m_normal.y + a_p.z * this.m_normal.z + this.m_dist;
        }

        public double GetDistance(Vec3DD a_p)
        {
            return a_p.x * this.m_normal.x + a_p.y * this.m_normal.y + a_p.z * this.m_normal.z + this.m_dist;
        }

        public PlaneD Normalize()
        {
            // Starting from default means a zero-length normal returns an all-zero plane instead
            // of dividing by zero.
            PlaneD result = default(PlaneD);
            // Dividing all four coefficients by the normal's length keeps the same plane. Normal
            // (0,2,0) with offset -4 becomes (0,1,0) with offset -2.
            double r = Math.Sqrt(this.m_normal.x * this.m_normal.x + this.m_normal.y * this.m_normal.y + this.m_normal.z * this.m_normal.z);
            if (r != 0)
            {
                result.m_normal.x = this.m_normal.x / r;
                result.m_normal.y = this.m_normal.y / r;
                result.m_normal.z = this.m_normal.z / r;
                result.m_dist = this.m_dist / r;
            }
            return result;
        }

        public double GetYFromXZ(double a_x, double a_z)
        {
            // Solves the equation for y. A zero normal.y makes the double division give infinity
            // or NaN rather than throw.
            return (-a_x * this.m_normal.x - a_z * this.m_normal.z - this.m_dist) / this.m_normal.y;
        }

        public bool IntersectRay(ref Vec3DD a_pos, ref Vec3DD a_dir, ref Vec3DD a_res, double threshold)
        {
            double num = this.m_normal.x * a_dir.x + this.m_normal.y * a_dir.y + this.m_normal.z * a_dir.z;
            double num2 = this.GetDistance(ref a_pos);
            // Rejects rays whose origin lies on one side while the direction leads further away.
            // An origin exactly on the plane passes this test and gives a_res equal to a_pos.
            if ((num2 > 0 && num > threshold) || (num2 < 0 && num < -threshold))
            {
                return false;
            }
            if (Math.Abs(num) <= threshold)
            {
                return false;
            }
            // t = -GetDistance(a_pos) / num. For plane y = 2, origin (0,0,0) and direction
            // (0,1,0), t is 2 and a_res is (0,2,0). a_res is written only on success.
            double num3 = -(this.m_normal.x * a_pos.x + this.m_normal.y * a_pos.y + this.m_normal.z * a_pos.z + this.m_dist) / num;
            a_res = a_pos + a_dir * num3;
            return true;
        }

        public bool IntersectRay(ref Vec3DD a_pos, ref Vec3DD a_dir, ref Vec3DD a_res)
        {
            return this.IntersectRay(ref a_pos, ref a_dir, ref a_res, 0.0001f);
        }

        public bool IntersectLine(ref Vec3DD a_pos, ref Vec3DD a_dir, ref Vec3DD a_res, double threshold)
        {
            double num = this.m_normal.x * a_dir.x + this.m_normal.y * a_dir.y + this.m_normal.z * a_dir.z;
            // There is no side test, unlike IntersectRay, so t may be negative and the hit may lie
            // behind a_pos.
            if (Math.Abs(num) <= threshold)
            {
                return false;
            }
            double num2 = -(this.m_normal.x * a_pos.x + this.m_normal.y * a_pos.y + this.m_normal.z * a_pos.z + this.m_dist) / num;
            a_res = a_pos + a_dir * num2;
            return true;
        }

        public bool IntersectLine(ref Vec3DD a_pos, ref Vec3DD a_dir, ref Vec3DD a_res)
        {
            return this.IntersectLine(ref a_pos, ref a_dir, ref a_res, 0.0001f);
        }

        public void Transform(ref Matrix44F mat)
        {
            // The point -m_dist·n lies on the plane when n has unit length. It is moved by the
            // matrix, the normal goes through TransformNormal, and the offset is rebuilt from
            // both.
            Vec3DD vec3DD = -this.m_dist * this.m_normal;
            Matrix44F.TransformNormal(ref mat, ref this.m_normal, out Vec3DD vec3DD2);
            Vec3DD vec3DD3 = vec3DD * mat;
            this.m_dist = -Vec3DD.Dot(ref vec3DD3, ref vec3DD2);
            this.m_normal = vec3DD2;
        }

        public void Transform(ref Matrix44D mat)
        {
            Vec3DD vec3DD = -this.m_dist * this.m_normal;
            Matrix44D.TransformNormal(ref mat, ref this.m_normal, out Vec3DD vec3DD2);
            Vec3DD vec3DD3 = vec3DD * mat;
            this.m_dist = -Vec3DD.Dot(ref vec3DD3, ref vec3DD2);
            this.m_normal = vec3DD2;
        }

        public Vec3DD Project(ref Vec3DD p)
        {
            PlaneD unit = this.Normalize();
            // Normalizing a copy turns GetDistance into a true distance. With plane y = 2 the
            // point (5,3,1) moves to (5,2,1). A zero normal leaves p unchanged.
            return p - unit.m_normal * unit.GetDistance(ref p);
        }
    }
}
