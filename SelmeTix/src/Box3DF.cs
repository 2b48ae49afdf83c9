/*
 * Single-precision axis-aligned box stored as public min and max corners. The static Empty has its
 * corners swapped past each other at ±1e11, so Merge can grow it from points or boxes, while
 * IsEmpty detects that sentinel. Containment and overlap tests read the corners directly.
 * ConvertTo enumerates the eight corners for the matrix operators, which re-bound the transformed
 * corners, and Split divides the box into eight pieces around a chosen point.
 */
using System;

namespace SelmeTix {
   public struct Box3DF {
      /// <summary>
      /// With min at +1e11 and max at -1e11, Empty has no volume, and the first finite point merged
      /// into it lowers its min and raises its max.
      /// </summary>
      public static readonly Box3DF Infinity = new Box3DF( new Vec3DF( -1e+11f, -1e+11f, -1e+11f ),  new Vec3DF( 1e+11f, 1e+11f, 1e+11f ) );
      public static readonly Box3DF Empty = new Box3DF( new Vec3DF( 1e+11f, 1e+11f, 1e+11f ),  new Vec3DF( -1e+11f, -1e+11f, -1e+11f ) );

      private const int C_QUADRANT_RIGHT = 0;
      private const int C_QUADRANT_LEFT = 1;
      private const int C_QUADRANT_MIDDLE = 2;

      public Vec3DF m_min;
      public Vec3DF m_max;

      public bool IsEmpty {
         // Only the x of min is checked: Empty's 1e+11f meets the >= test, while Infinity and any
         // box built from real points fall below it.
         get { return m_min.x >= 1e+11f; }
      }

      public Vec3DF Center {
         get { return (m_min + m_max) * 0.5f; }
      }

      public Box3DF(Vec3DF min, Vec3DF max) {
         m_min = min;
         m_max = max;
      }

      public Box3DF(ref Vec3DF min, ref Vec3DF max) {
         m_min = min;
         m_max = max;
      }

      /// <summary>
      /// min = center - size and max = center + size, so size is half the edge rather than the full
      /// edge.
      /// </summary>
      public Box3DF(Vec3DF center, float size) {
         m_min = center - size;
         m_max = center + size;
      }

      public Box3DF(ref Vec3DF center, float size) {
         m_min = center - size;
         m_max = center + size;
      }

      /// <summary>
      /// Builds the cube around the sphere; it is larger than the sphere except at the six points
      /// where the sphere touches its faces.
      /// </summary>
      public Box3DF(ref Sphere3DF sphere) {
         m_min = sphere.m_center - new Vec3DF( sphere.m_radius, sphere.m_radius, sphere.m_radius );
         m_max = sphere.m_center + new Vec3DF( sphere.m_radius, sphere.m_radius, sphere.m_radius );
      }

      /// <summary>
      /// Each axis is widened on its own: box (0,0,0)-(1,1,1) merged with (3,-2,0.5) becomes
      /// (0,-2,0)-(3,1,1).
      /// </summary>
      public void Merge(ref Vec3DF a_vec) {
         if (a_vec.x < m_min.x) {
            m_min.x = a_vec.x;
         }
         if (a_vec.y < m_min.y) {
            m_min.y = a_vec.y;
         }
         if (a_vec.z < m_min.z) {
            m_min.z = a_vec.z;
         }

         if (a_vec.x > m_max.x) {
            m_max.x = a_vec.x;
         }
         if (a_vec.y > m_max.y) {
            m_max.y = a_vec.y;
         }
         if (a_vec.z > m_max.z) {
            m_max.z = a_vec.z;
         }
      }

      public void Merge(Vec3DF a_vec) {
         if (a_vec.x < m_min.x) {
            m_min.x = a_vec.x;
         }
         if (a_vec.y < m_min.y) {
            m_min.y = a_vec.y;
         }
         if (a_vec.z < m_min.z) {
            m_min.z = a_vec.z;
         }

         if (a_vec.x > m_max.x) {
            m_max.x = a_vec.x;
         }
         if (a_vec.y > m_max.y) {
            m_max.y = a_vec.y;
         }
         if (a_vec.z > m_max.z) {
            m_max.z = a_vec.z;
         }
      }

      /// <summary>
      /// Empty boxes are handled before the per-axis pass. An empty argument is ignored and an
      /// empty target copies the argument, so the sentinel values are not mixed into a real bound.
      /// </summary>
      public void Merge(ref Box3DF a_box) {
         if (a_box.IsEmpty) {
            return;
         }
         else if (IsEmpty) {
            m_min = a_box.m_min;
            m_max = a_box.m_max;
            return;
         }
         if (a_box.m_min.x < m_min.x) {
            m_min.x = a_box.m_min.x;
         }
         if (a_box.m_min.y < m_min.y) {
            m_min.y = a_box.m_min.y;
         }
         if (a_box.m_min.z < m_min.z) {
            m_min.z = a_box.m_min.z;
         }

         if (a_box.m_max.x > m_max.x) {
            m_max.x = a_box.m_max.x;
         }
         if (a_box.m_max.y > m_max.y) {
            m_max.y = a_box.m_max.y;
         }
         if (a_box.m_max.z > m_max.z) {
            m_max.z = a_box.m_max.z;
         }
      }

      /// <summary>
      /// Convert to 8 corner points.
      /// </summary>
      /// <param name="a_corners"></param>
      public void ConvertTo(Vec3DF[] a_corners) {
         // Throws ArgumentException unless given exactly eight slots. Index 0 is the min corner
         // and 6 the max corner, and 4 to 7 repeat 0 to 3 raised from min y to max y.
         if (a_corners.Length != 8) {
            throw new ArgumentException( "a_corners.Length != 8" );
         }
         a_corners[0] = new Vec3DF( m_min.x, m_min.y, m_min.z );
         a_corners[1] = new Vec3DF( m_max.x, m_min.y, m_min.z );
         a_corners[2] = new Vec3DF( m_max.x, m_min.y, m_max.z );
         a_corners[3] = new Vec3DF( m_min.x, m_min.y, m_max.z );

         a_corners[4] = new Vec3DF( m_min.x, m_max.y, m_min.z );
         a_corners[5] = new Vec3DF( m_max.x, m_max.y, m_min.z );
         a_corners[6] = new Vec3DF( m_max.x, m_max.y, m_max.z );
         a_corners[7] = new Vec3DF( m_min.x, m_max.y, m_max.z );
      }

      public Vec3DF[] ConvertTo() {
         Vec3DF[] corners = new Vec3DF[8];
         ConvertTo( corners );
         return corners;
      }

      /// <summary>
      /// Inclusive on every face; in the Empty sentinel min exceeds max on each axis, so no point
      /// passes.
      /// </summary>
      public bool IsIn(ref Vec3DF a_pos) {
         return (a_pos.x >= m_min.x && a_pos.x <= m_max.x) &&
             (a_pos.y >= m_min.y && a_pos.y <= m_max.y) &&
             (a_pos.z >= m_min.z && a_pos.z <= m_max.z);
      }
      public bool IsIn(Vec3DF a_pos) {
         return (a_pos.x >= m_min.x && a_pos.x <= m_max.x) &&
             (a_pos.y >= m_min.y && a_pos.y <= m_max.y) &&
             (a_pos.z >= m_min.z && a_pos.z <= m_max.z);
      }

      /// <summary>
      /// Containment of a whole box: each of its faces must lie on or inside the matching face of
      /// this one.
      /// </summary>
      public bool IsIn(ref Box3DF box) {
         return (box.m_min.x >= this.m_min.x) &&
             (box.m_max.x <= this.m_max.x) &&
             (box.m_min.y >= this.m_min.y) &&
             (box.m_max.y <= this.m_max.y) &&
             (box.m_min.z >= this.m_min.z) &&
             (box.m_max.z <= this.m_max.z);
      }

      /// <summary>
      /// Overlap test with strict inequalities: two unit boxes meeting at x = 1 do not intersect,
      /// and an Empty box gives false against any box whose coordinates stay within ±1e11.
      /// </summary>
      public bool Intersects(ref Box3DF box) {
         return ((box.m_min.x < this.m_max.x) &&
             (box.m_max.x > this.m_min.x) &&
             (box.m_min.y < this.m_max.y) &&
             (box.m_max.y > this.m_min.y) &&
             (box.m_min.z < this.m_max.z) &&
             (box.m_max.z > this.m_min.z));
      }

      /// <summary>
      /// Bounds the image of the box under the matrix by pushing every corner through it and
      /// merging the results, so a rotation yields a box that encloses the rotated one; an Empty
      /// box passes through untouched.
      /// </summary>
      public static Box3DF operator *(Box3DF box, Matrix44F a_mat) {
         if (box.IsEmpty) {
            return box;
         }
         Box3DF newBox = Empty;
         Vec3DF[] corners = box.ConvertTo();
         newBox.Merge( corners[0] * a_mat );
         newBox.Merge( corners[1] * a_mat );
         newBox.Merge( corners[2] * a_mat );
         newBox.Merge( corners[3] * a_mat );

         newBox.Merge( corners[4] * a_mat );
         newBox.Merge( corners[5] * a_mat );
         newBox.Merge( corners[6] * a_mat );
         newBox.Merge( corners[7] * a_mat );

         return newBox;
      }
      /// <summary>
      /// Double-matrix variant that uses the same corner-merge approach.
      /// </summary>
      public static Box3DF operator *(Box3DF box, Matrix44D a_mat) {
         if (box.IsEmpty) {
            return box;
         }
         Box3DF newBox = Empty;
         Vec3DF[] corners = box.ConvertTo();
         newBox.Merge( corners[0] * a_mat );
         newBox.Merge( corners[1] * a_mat );
         newBox.Merge( corners[2] * a_mat );
         newBox.Merge( corners[3] * a_mat );

         newBox.Merge( corners[4] * a_mat );
         newBox.Merge( corners[5] * a_mat );
         newBox.Merge( corners[6] * a_mat );
         newBox.Merge( corners[7] * a_mat );

         return newBox;
      }

      /// <summary>
      /// Split a box in the base eight smaller pieces.
      /// </summary>
      /// <param name="at"></param>
      /// <returns></returns>
      public Box3DF[] Split(ref Vec3DF at) {
         // Allocates the eight-element result and delegates to the filling overload.
         Box3DF[] split = new Box3DF[8];
         this.Split( ref at, split );
         return split;
      }

      public Box3DF[] Split(Vec3DF at) {
         Box3DF[] split = new Box3DF[8];
         this.Split( ref at, split );
         return split;
      }

      /// <summary>
      /// Throws unless b holds eight slots. Each child takes at as one corner and a corner of this
      /// box as the opposite one, so at is expected to lie inside the box. Index bits choose halves
      /// as x = 1, z = 2, y = 4, so splitting (0,0,0)-(4,4,4) at (1,2,3) gives b[3] =
      /// (1,0,3)-(4,2,4).
      /// </summary>
      public void Split(ref Vec3DF at, Box3DF[] b) {
         if (b.Length != 8) {
            throw new ArgumentException( "b.Length != 8" );
         }
         ConvertTo();
         b[0] = new Box3DF( new Vec3DF( m_min.x, m_min.y, m_min.z ), new Vec3DF( at.x, at.y, at.z ) );
         b[1] = new Box3DF( new Vec3DF( at.x, m_min.y, m_min.z ), new Vec3DF( m_max.x, at.y, at.z ) );
         b[2] = new Box3DF( new Vec3DF( m_min.x, m_min.y, at.z ), new Vec3DF( at.x, at.y, m_max.z ) );
         b[3] = new Box3DF( new Vec3DF( at.x, m_min.y, at.z ), new Vec3DF( m_max.x, at.y, m_max.z ) );

         b[4] = new Box3DF( new Vec3DF( m_min.x, at.y, m_min.z ), new Vec3DF( at.x, m_max.y, at.z ) );
         b[5] = new Box3DF( new Vec3DF( at.x, at.y, m_min.z ), new Vec3DF( m_max.x, m_max.y, at.z ) );
         b[6] = new Box3DF( new Vec3DF( m_min.x, at.y, at.z ), new Vec3DF( at.x, m_max.y, m_max.z ) );
         b[7] = new Box3DF( new Vec3DF( at.x, at.y, at.z ), new Vec3DF( m_max.x, m_max.y, m_max.z ) );
      }
      public void Split(Vec3DF at, Box3DF[] b) {
         if (b.Length != 8) {
            throw new ArgumentException( "b.Length != 8" );
         }
         ConvertTo();
         b[0] = new Box3DF( new Vec3DF( m_min.x, m_min.y, m_min.z ), new Vec3DF( at.x, at.y, at.z ) );
         b[1] = new Box3DF( new Vec3DF( at.x, m_min.y, m_min.z ), new Vec3DF( m_max.x, at.y, at.z ) );
         b[2] = new Box3DF( new Vec3DF( m_min.x, m_min.y, at.z ), new Vec3DF( at.x, at.y, m_max.z ) );
         b[3] = new Box3DF( new Vec3DF( at.x, m_min.y, at.z ), new Vec3DF( m_max.x, at.y, m_max.z ) );

         b[4] = new Box3DF( new Vec3DF( m_min.x, at.y, m_min.z ), new Vec3DF( at.x, m_max.y, at.z ) );
         b[5] = new Box3DF( new Vec3DF( at.x, at.y, m_min.z ), new Vec3DF( m_max.x, m_max.y, at.z ) );
         b[6] = new Box3DF( new Vec3DF( m_min.x, at.y, at.z ), new Vec3DF( at.x, m_max.y, m_max.z ) );
         b[7] = new Box3DF( new Vec3DF( at.x, at.y, at.z ), new Vec3DF( m_max.x, m_max.y, m_max.z ) );
      }
   }
}
