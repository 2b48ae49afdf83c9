/*
 * Single-precision twin of the double sphere: center plus radius, with a negative radius meaning
 * empty. It answers surface distance, ray–sphere hit parameters and a two-sphere visibility test
 * from a viewpoint. Distance and ray queries give 0 or false for an empty sphere before doing any
 * math.
 */
using System;

namespace SelmeTix
{
    public struct Sphere3DF
    {
        /// <summary>
        /// Empty uses -1, but IsEmpty treats every negative radius the same way.
        /// </summary>
        public static readonly Sphere3DF Empty = new Sphere3DF(default(Vec3DF), -1f);
        public Vec3DF m_center;
        public float m_radius;

        public bool IsEmpty => m_radius < 0f;

        public Sphere3DF(Vec3DF center, float radius)
        {
            m_center = center;
            m_radius = radius;
        }

        public Sphere3DF(ref Vec3DF center, float radius)
        {
            m_center = center;
            m_radius = radius;
        }

        /// <summary>
        /// The half diagonal becomes the radius: a 3×4×0 box gives radius 2.5 around its midpoint.
        /// An empty box stays empty.
        /// </summary>
        public Sphere3DF(ref Box3DF a_box)
        {
            if (a_box.IsEmpty)
            {
                m_radius = -1f;
                m_center = default(Vec3DF);
            }
            else
            {
                m_center = (a_box.m_min + a_box.m_max) * 0.5f;
                m_radius = a_box.m_min.GetDistance(ref a_box.m_max) * 0.5f;
            }
        }

        /// <summary>
        /// Subtracts the radius from the center distance and clamps to 0, so any point inside or on
        /// the sphere reports 0.
        /// </summary>
        public float GetDistance(ref Vec3DF a_pos)
        {
            if (IsEmpty)
            {
                return 0f;
            }
            float distance = a_pos.GetDistance(ref m_center);
            distance -= m_radius;
            if (distance < 0f)
            {
                distance = 0f;
            }
            return distance;
        }

        public float GetDistance(Vec3DF a_pos)
        {
            if (IsEmpty)
            {
                return 0f;
            }
            float distance = a_pos.GetDistance(ref m_center);
            distance -= m_radius;
            if (distance < 0f)
            {
                distance = 0f;
            }
            return distance;
        }

        /// <summary>
        /// Only m_center goes through the matrix; the radius is not rescaled.
        /// </summary>
        public void Transform(ref Matrix44F mat)
        {
            Matrix44F.Transform(ref mat, ref m_center, out m_center);
        }

        /// <summary>
        /// Solves t² + 2·halfB·t + c = 0 for the ray orig + t·dir, which matches the sphere only
        /// when dir is normalized. Example: orig (3,0,0), dir (-1,0,0), radius 1 at the origin
        /// gives halfB = -3, c = 8, t0 = 2, t1 = 4. A negative discriminant means a miss.
        /// </summary>
        public bool Intersect(ref Vec3DF orig, ref Vec3DF dir, out float t0, out float t1)
        {
            t0 = 0f;
            t1 = 0f;
            if (IsEmpty)
            {
                return false;
            }

            Vec3DF offset = orig - m_center;
            float halfB = dir ^ offset;
            float c = (offset ^ offset) - (m_radius * m_radius);
            float discriminant = (halfB * halfB) - c;
            if (discriminant < 0f)
            {
                return false;
            }
            discriminant = (float)Math.Sqrt(discriminant);
            t0 = -halfB - discriminant;
            t1 = -halfB + discriminant;
            return true;
        }

        /// <summary>
        /// Works with unit directions from view and the ratios radius/distance for both spheres,
        /// returning true from the first test that holds.
        /// </summary>
        public bool HorizonCulling(ref Vec3DF view, ref Sphere3DF obj)
        {
            Vec3DF toThis = m_center - view;
            Vec3DF toObj = obj.m_center - view;
            float length = toThis.Length;
            float objLength = toObj.Length;
            float radius = m_radius;
            float objRadius = obj.m_radius;
            float invLength = 1f / length;
            float invObjLength = 1f / objLength;
            toThis *= invLength;
            toObj *= invObjLength;
            float cosAngle = Vec3DF.Dot(ref toThis, ref toObj);
            float sizeThis = radius * invLength;
            float sizeObj = objRadius * invObjLength;
            if (cosAngle <= sizeThis * sizeObj)
            {
                return true;
            }
            // Equivalent to (cosAngle − sizeThis·sizeObj)² < (1 − sizeThis²)(1 − sizeObj²),
            // written out in full.
            if ((((((((-2f * cosAngle) * sizeThis) * sizeObj) + (sizeThis * sizeThis)) + (sizeObj * sizeObj)) - 1f) + (cosAngle * cosAngle)) < 0f)
            {
                return true;
            }
            // r²/distance from the center toward view marks the tangent circle seen from view;
            // obj's center is then tested against the plane through it, whose normal faces view.
            float planeOffset = (radius * radius) * invLength;
            Vec3DF point = m_center - (planeOffset * toThis);
            Vec3DF normal = -toThis;
            PlaneF planeF = new PlaneF(ref normal, ref point);
            return planeF.GetDistance(ref obj.m_center) > 0f;
        }
    }
}
