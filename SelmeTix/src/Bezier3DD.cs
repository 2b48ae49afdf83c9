/*
 * Evaluates a cubic Bezier curve in doubles from four stored control points, blending them by the
 * cubic Bernstein weights of a parameter t.
 */
namespace SelmeTix {
   /// <summary>
   /// Cubic bezier curve
   /// </summary>
   public struct Bezier3DD {
      public Bezier3DD(Vec3DD p0, Vec3DD p1, Vec3DD p2, Vec3DD p3) {
         this.m_p0 = p0;
         this.m_p1 = p1;
         this.m_p2 = p2;
         this.m_p3 = p3;
      }
      public Bezier3DD(ref Vec3DD p0, ref Vec3DD p1, ref Vec3DD p2, ref Vec3DD p3) {
         this.m_p0 = p0;
         this.m_p1 = p1;
         this.m_p2 = p2;
         this.m_p3 = p3;
      }

      public Vec3DD Eval(double t) {
         //t = 0 => p0
         //t = 1 => p3
         double a = (1 - t) * (1 - t) * (1 - t);
         double b = 3 * t * (1 - t) * (1 - t);
         double c = 3 * t * t * (1 - t);
         double d = t * t * t;

         // The four weights sum to one for any t; at t = 0.5 they are 0.125, 0.375, 0.375 and
         // 0.125, so the two inner control points pull hardest at mid-curve.
         return m_p0 * a + m_p1 * b + m_p2 * c + m_p3 * d;
      }

      private Vec3DD m_p0;
      private Vec3DD m_p1;
      private Vec3DD m_p2;
      private Vec3DD m_p3;
   }
}
