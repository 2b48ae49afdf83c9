/*
 * Axis-aligned box in doubles, kept as public min and max corners, with an inverted sentinel Empty
 * (min far above max) that Merge grows point by point or box by box. Containment and overlap
 * queries read the corners directly. ConvertTo lists the eight corners, which the matrix operators
 * transform and re-merge into a new enclosing box, and Split cuts the box into eight children at a
 * given point. Most operations come in ref and by-value pairs with identical bodies.
 */
using System;

namespace SelmeTix {
   public struct Box3DD {
      /// <summary>
      /// Infinity spans about ±1e11 on each axis; Empty swaps the two corners, so any real point
      /// lies below its min and above its max.
      /// </summary>
      public static readonly Box3DD Infinity = new Box3DD( new Vec3DD( -9.9999999999e+10, -9.9999999999e+10, -9.9999999999e+10 ),  new Vec3DD( 9.9999999999e+10, 9.9999999999e+10, 9.9999999999e+10 ) );
      public static readonly Box3DD Empty = new Box3DD( new Vec3DD( 9.9999999999e+10, 9.9999999999e+10, 9.9999999999e+10 ),  new Vec3DD( -9.9999999999e+10, -9.9999999999e+10, -9.9999999999e+10 ) );

      private const int C_QUADRANT_RIGHT = 0;
      private const int C_QUADRANT_LEFT = 1;
      private const int C_QUADRANT_MIDDLE = 2;

      public Vec3DD m_min;
      public Vec3DD m_max;

      public bool IsEmpty {
         // Only min.x is tested, against a threshold just under the sentinel, so Empty reports
         // true while Infinity, whose min.x is negative, does not.
         get { return m_min.x >= 9.9999999998e+10; }
      }

      public Vec3DD Center {
         get { return (m_min + m_max) * 0.5; }
      }

      public Box3DD(Vec3DD min, Vec3DD max) {
         m_min = min;
         m_max = max;
      }

      public Box3DD(ref Vec3DD min, ref Vec3DD max) {
         m_min = min;
         m_max = max;
      }

      /// <summary>
      /// size is subtracted from and added to center, so it acts as a half-extent and the box is
      /// twice size across.
      /// </summary>
      public Box3DD(Vec3DD center, double size) {
         m_min = center - size;
         m_max = center + size;
      }

      public Box3DD(ref Vec3DD center, double size) {
         m_min = center - size;
         m_max = center + size;
      }

      /// <summary>
      /// Builds the cube that bounds the sphere, reaching radius from its center in both
      /// directions.
      /// </summary>
      public Box3DD(ref Sphere3DD sphere) {
         m_min = sphere.m_center - new Vec3DD( sphere.m_radius, sphere.m_radius, sphere.m_radius );
         m_max = sphere.m_center + new Vec3DD( sphere.m_radius, sphere.m_radius, sphere.m_radius );
      }

      /// <summary>
      /// Starting from Empty, the first point sets both min and max to itself because every
      /// coordinate beats both sentinels; merging (0,0,0) then (2,-1,5) gives min (0,-1,0) and max
      /// (2,0,5).
      /// </summary>
      public void Merge(ref Vec3DD a_vec) {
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

      public void Merge(Vec3DD a_vec) {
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
      /// An empty argument leaves this box unchanged and an empty target takes the argument's
      /// corners outright; the per-axis pass below runs only when both are non-empty.
      /// </summary>
      public void Merge(ref Box3DD a_box) {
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
      public void ConvertTo(Vec3DD[] a_corners) {
         // Exactly eight slots are required. Corners 0 to 3 lie on the min-y face and 4 to 7
         // repeat the same x/z pattern on the max-y face, so corner i+4 sits directly above corner
         // i.
         if (a_corners.Length != 8) {
            throw new ArgumentException( "a_corners.Length != 8" );
         }
         a_corners[0] = new Vec3DD( m_min.x, m_min.y, m_min.z );
         a_corners[1] = new Vec3DD( m_max.x, m_min.y, m_min.z );
         a_corners[2] = new Vec3DD( m_max.x, m_min.y, m_max.z );
         a_corners[3] = new Vec3DD( m_min.x, m_min.y, m_max.z );

         a_corners[4] = new Vec3DD( m_min.x, m_max.y, m_min.z );
         a_corners[5] = new Vec3DD( m_max.x, m_max.y, m_min.z );
         a_corners[6] = new Vec3DD( m_max.x, m_max.y, m_max.z );
         a_corners[7] = new Vec3DD( m_min.x, m_max.y, m_max.z );
      }

      public Vec3DD[] ConvertTo() {
         Vec3DD[] corners = new Vec3DD[8];
         ConvertTo( corners );
         return corners;
      }

      /// <summary>
      /// Bounds are inclusive, so points on a face count as inside; an Empty box contains no point
      /// because its min exceeds its max on every axis.
      /// </summary>
      public bool IsIn(ref Vec3DD a_pos) {
         return (a_pos.x >= m_min.x && a_pos.x <= m_max.x) &&
             (a_pos.y >= m_min.y && a_pos.y <= m_max.y) &&
             (a_pos.z >= m_min.z && a_pos.z <= m_max.z);
      }
      public bool IsIn(Vec3DD a_pos) {
         return (a_pos.x >= m_min.x && a_pos.x <= m_max.x) &&
             (a_pos.y >= m_min.y && a_pos.y <= m_max.y) &&
             (a_pos.z >= m_min.z && a_pos.z <= m_max.z);
      }

      /// <summary>
      /// True when the argument lies wholly within this box, shared faces included.
      /// </summary>
      public bool IsIn(ref Box3DD box) {
         return (box.m_min.x >= this.m_min.x) &&
             (box.m_max.x <= this.m_max.x) &&
             (box.m_min.y >= this.m_min.y) &&
             (box.m_max.y <= this.m_max.y) &&
             (box.m_min.z >= this.m_min.z) &&
             (box.m_max.z <= this.m_max.z);
      }

      /// <summary>
      /// Comparisons are strict, so boxes that only share a face or edge do not intersect.
      /// </summary>
      public bool Intersects(ref Box3DD box) {
         return ((box.m_min.x < this.m_max.x) &&
             (box.m_max.x > this.m_min.x) &&
             (box.m_min.y < this.m_max.y) &&
             (box.m_max.y > this.m_min.y) &&
             (box.m_min.z < this.m_max.z) &&
             (box.m_max.z > this.m_min.z));
      }

      /// <summary>
      /// Transforms all eight corners and merges them into Empty, giving the axis-aligned box
      /// around the transformed box, which can be larger than the original after a rotation. An
      /// Empty input is returned as is, so its sentinel corners are never transformed.
      /// </summary>
      public static Box3DD operator *(Box3DD box, Matrix44F a_mat) {
         if (box.IsEmpty) {
            return box;
         }
         Box3DD newBox = Empty;
         Vec3DD[] corners = box.ConvertTo();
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
      /// Same corner-by-corner bound as the single-precision matrix overload, using a double
      /// matrix.
      /// </summary>
      public static Box3DD operator *(Box3DD box, Matrix44D a_mat) {
         if (box.IsEmpty) {
            return box;
         }
         Box3DD newBox = Empty;
         Vec3DD[] corners = box.ConvertTo();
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
      public Box3DD[] Split(ref Vec3DD at) {
         // Returns a new eight-element array filled by the overload that writes into a caller's
         // array.
         Box3DD[] split = new Box3DD[8];
         this.Split( ref at, split );
         return split;
      }

      /// <summary>
      /// The by-value at is a local copy, so passing it by ref to the filler cannot change the
      /// caller's point.
      /// </summary>
      public Box3DD[] Split(Vec3DD at) {
         Box3DD[] split = new Box3DD[8];
         this.Split( ref at, split );
         return split;
      }

      /// <summary>
      /// at becomes the shared corner of all eight children and is not checked against the box, so
      /// the children are well formed only when at lies inside it. Index bit 0 selects the upper x
      /// half, bit 1 the upper z half and bit 2 the upper y half: splitting (0,0,0)-(2,2,2) at
      /// (1,1,1) gives b[5] = (1,1,0)-(2,2,1).
      /// </summary>
      public void Split(ref Vec3DD at, Box3DD[] b) {
         if (b.Length != 8) {
            throw new ArgumentException( "b.Length != 8" );
         }
         ConvertTo();
         b[0] = new Box3DD( new Vec3DD( m_min.x, m_min.y, m_min.z ), new Vec3DD( at.x, at.y, at.z ) );
         b[1] = new Box3DD( new Vec3DD( at.x, m_min.y, m_min.z ), new Vec3DD( m_max.x, at.y, at.z ) );
         b[2] = new Box3DD( new Vec3DD( m_min.x, m_min.y, at.z ), new Vec3DD( at.x, at.y, m_max.z ) );
         b[3] = new Box3DD( new Vec3DD( at.x, m_min.y, at.z ), new Vec3DD( m_max.x, at.y, m_max.z ) );

         b[4] = new Box3DD( new Vec3DD( m_min.x, at.y, m_min.z ), new Vec3DD( at.x, m_max.y, at.z ) );
         b[5] = new Box3DD( new Vec3DD( at.x, at.y, m_min.z ), new Vec3DD( m_max.x, m_max.y, at.z ) );
         b[6] = new Box3DD( new Vec3DD( m_min.x, at.y, at.z ), new Vec3DD( at.x, m_max.y, m_max.z ) );
         b[7] = new Box3DD( new Vec3DD( at.x, at.y, at.z ), new Vec3DD( m_max.x, m_max.y, m_max.z ) );
      }
      public void Split(Vec3DD at, Box3DD[] b) {
         if (b.Length != 8) {
            throw new ArgumentException( "b.Length != 8" );
         }
         ConvertTo();
         b[0] = new Box3DD( new Vec3DD( m_min.x, m_min.y, m_min.z ), new Vec3DD( at.x, at.y, at.z ) );
         b[1] = new Box3DD( new Vec3DD( at.x, m_min.y, m_min.z ), new Vec3DD( m_max.x, at.y, at.z ) );
         b[2] = new Box3DD( new Vec3DD( m_min.x, m_min.y, at.z ), new Vec3DD( at.x, at.y, m_max.z ) );
         b[3] = new Box3DD( new Vec3DD( at.x, m_min.y, at.z ), new Vec3DD( m_max.x, at.y, m_max.z ) );

         b[4] = new Box3DD( new Vec3DD( m_min.x, at.y, m_min.z ), new Vec3DD( at.x, m_max.y, at.z ) );
         b[5] = new Box3DD( new Vec3DD( at.x, at.y, m_min.z ), new Vec3DD( m_max.x, m_max.y, at.z ) );
         b[6] = new Box3DD( new Vec3DD( m_min.x, at.y, at.z ), new Vec3DD( at.x, m_max.y, m_max.z ) );
         b[7] = new Box3DD( new Vec3DD( at.x, at.y, at.z ), new Vec3DD( m_max.x, m_max.y, m_max.z ) );
      }
   }
}
