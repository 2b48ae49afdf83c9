/*
 * Double-precision sphere used for distance queries, ray hits and a visibility test between two
 * spheres seen from a viewpoint. Any negative radius marks the sphere as empty. Each query checks
 * IsEmpty first and returns 0 or false for an empty sphere. HorizonCulling does not check IsEmpty.
 */
using System;

namespace SelmeTix
{
    public struct Sphere3DD
    {
        /// <summary>
        /// Any negative radius counts as empty through IsEmpty; radius 0 is a point and is not
        /// empty.
        /// </summary>
        public static readonly Sphere3DD Empty = new Sphere3DD(default(Vec3DD), -1.0);
        public Vec3DD m_center;
        public double m_radius;

        public bool IsEmpty => m_radius < 0.0;

        public Sphere3DD(Vec3DD center, double radius)
        {
            m_center = center;
            m_radius = radius;
        }

        public Sphere3DD(ref Vec3DD center, double radius)
        {
            m_center = center;
            m_radius = radius;
        }

        /// <summary>
        /// Encloses a box by its half diagonal: the box (0,0,0)–(2,2,2) gives center (1,1,1) and
        /// radius √12/2 ≈ 1.732. An empty box gives an empty sphere.
        /// </summary>
        public Sphere3DD(ref Box3DD a_box)
        {
            if (a_box.IsEmpty)
            {
                m_radius = -1.0;
                m_center = default(Vec3DD);
            }
            else
            {
                m_center = (a_box.m_min + a_box.m_max) * 0.5;
                m_radius = a_box.m_min.GetDistance(ref a_box.m_max) * 0.5;
            }
        }

        /// <summary>
        /// Gives the distance from a_pos to the surface, clamped to 0 inside the sphere. A point 5
        /// from the center of a radius-2 sphere gives 3.
        /// </summary>
        public double GetDistance(ref Vec3DD a_pos)
        {
            if (IsEmpty)
            {
                return 0.0;
            }
            double distance = a_pos.GetDistance(ref m_center);
            distance -= m_radius;
            if (distance < 0.0)
            {
                distance = 0.0;
            }
            return distance;
        }

        public double GetDistance(Vec3DD a_pos)
        {
            if (IsEmpty)
            {
                return 0.0;
            }
            double distance = a_pos.GetDistance(ref m_center);
            distance -= m_radius;
            if (distance < 0.0)
            {
                distance = 0.0;
            }
            return distance;
        }

        /// <summary>
        /// Moves only the center; m_radius stays as it was.
        /// </summary>
        public void Transform(ref Matrix44F mat)
        {
            Matrix44F.Transform(ref mat, ref m_center, out m_center);
        }

        /// <summary>
        /// t0 and t1 are the roots of t² + 2·halfB·t + c = 0, which is the ray–sphere equation when
        /// dir has unit length and ^ is a dot product. For orig (0,0,-5), dir (0,0,1) and a unit
        /// sphere at the origin: halfB = -5, c = 24, root 1, so t0 = 4 and t1 = 6. t0 ≤ t1, and
        /// both may be negative.
        /// </summary>
        public bool Intersect(ref Vec3DD orig, ref Vec3DD dir, out double t0, out double t1)
        {
            t0 = 0.0;
            t1 = 0.0;
            if (IsEmpty)
            {
                return false;
            }

            Vec3DD offset = orig - m_center;
            double halfB = dir ^ offset;
            double c = (offset ^ offset) - (m_radius * m_radius);
            double discriminant = (halfB * halfB) - c;
            if (discriminant < 0.0)
            {
                return false;
            }
            discriminant = Math.Sqrt(discriminant);
            t0 = -halfB - discriminant;
            t1 = -halfB + discriminant;
            return true;
        }

        /// <summary>
        /// Normalizes the directions from view to both centers; sizeThis and sizeObj are radius
        /// over distance. It returns true as soon as either early test holds, and otherwise decides
        /// by a plane.
        /// </summary>
        public bool HorizonCulling(ref Vec3DD view, ref Sphere3DD obj)
        {
            Vec3DD toThis = m_center - view;
            Vec3DD toObj = obj.m_center - view;
            double length = toThis.Length;
            double objLength = toObj.Length;
            double radius = m_radius;
            double objRadius = obj.m_radius;
            double invLength = 1.0 / length;
            double invObjLength = 1.0 / objLength;
            toThis *= invLength;
            toObj *= invObjLength;
            double cosAngle = Vec3DD.Dot(ref toThis, ref toObj);
            double sizeThis = radius * invLength;
            double sizeObj = objRadius * invObjLength;
            if (cosAngle <= sizeThis * sizeObj)
            {
                return true;
            }
            // Expands to (cosAngle − sizeThis·sizeObj)² − (1 − sizeThis²)(1 − sizeObj²) < 0.
            if ((((((((-2.0 * cosAngle) * sizeThis) * sizeObj) + (sizeThis * sizeThis)) + (sizeObj * sizeObj)) - 1.0) + (cosAngle * cosAngle)) < 0.0)
            {
                return true;
            }
            // Places the plane where tangent lines from view touch this sphere. For r = 1 and
            // distance 2, the offset is 0.5, so the plane lies 1.5 from view along the axis, with
            // its normal pointing back toward view.
            double planeOffset = (radius * radius) * invLength;
            Vec3DD point = m_center - (planeOffset * toThis);
            Vec3DD normal = -toThis;
            PlaneD planeD = new PlaneD(ref normal, ref point);
            return planeD.GetDistance(ref obj.m_center) > 0.0;
        }
    }
}
