/*
 * Evaluates a single-precision cubic Bezier curve: Eval weights the four stored control points by
 * the cubic Bernstein polynomials of t.
 */
namespace SelmeTix {
   /// <summary>
   /// Cubic bezier curve
   /// </summary>
   public struct Bezier3DF {
      public Bezier3DF(Vec3DF p0, Vec3DF p1, Vec3DF p2, Vec3DF p3) {
         this.m_p0 = p0;
         this.m_p1 = p1;
         this.m_p2 = p2;
         this.m_p3 = p3;
      }
      public Bezier3DF(ref Vec3DF p0, ref Vec3DF p1, ref Vec3DF p2, ref Vec3DF p3) {
         this.m_p0 = p0;
         this.m_p1 = p1;
         this.m_p2 = p2;
         this.m_p3 = p3;
      }

      public Vec3DF Eval(float t) {
         //t = 0 => p0
         //t = 1 => p3
         float a = (1 - t) * (1 - t) * (1 - t);
         float b = 3 * t * (1 - t) * (1 - t);
         float c = 3 * t * t * (1 - t);
         float d = t * t * t;

         // t is not clamped, so values outside 0..1 extrapolate beyond the end points; t = 0.25
         // gives weights 0.421875, 0.421875, 0.140625 and 0.015625.
         return m_p0 * a + m_p1 * b + m_p2 * c + m_p3 * d;
      }

      private Vec3DF m_p0;
      private Vec3DF m_p1;
      private Vec3DF m_p2;
      private Vec3DF m_p3;
   }
}
