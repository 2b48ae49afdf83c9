/*
 * Assertion helpers used by the geometry and colour tests. Scalars compare by absolute difference
 * within 1e-4 by default. Vectors and quaternions compare component by component, and a matrix
 * compares 16 entries in the order it enumerates them.
 */
using Xunit;

namespace SelmeTix.Tests
{
    /// <summary>
    /// Component-wise comparisons with a tolerance, so a failure names the component that is off.
    /// </summary>
    internal static class Near
    {
        public static void Eq(double expected, double actual, double tol = 1e-4)
        {
            Assert.True(System.Math.Abs(expected - actual) <= tol, $"expected {expected}, got {actual}");
        }

        public static void Eq(Vec3DD e, Vec3DD a, double tol = 1e-4)
        {
            Eq(e.x, a.x, tol); Eq(e.y, a.y, tol); Eq(e.z, a.z, tol);
        }

        public static void Eq(Vec3DF e, Vec3DF a, double tol = 1e-4)
        {
            Eq(e.x, a.x, tol); Eq(e.y, a.y, tol); Eq(e.z, a.z, tol);
        }

        public static void Eq(QuaternionD e, QuaternionD a, double tol = 1e-4)
        {
            Eq(e.x, a.x, tol); Eq(e.y, a.y, tol); Eq(e.z, a.z, tol); Eq(e.w, a.w, tol);
        }

        public static void Eq(Matrix44D e, Matrix44D a, double tol = 1e-4)
        {
            // The matrices are read through their enumerators into lists, so entries are compared
            // in enumeration order and each must yield at least 16 values.
            var ea = new System.Collections.Generic.List<double>(e);
            var aa = new System.Collections.Generic.List<double>(a);
            for (int i = 0; i < 16; i++)
                Assert.True(System.Math.Abs(ea[i] - aa[i]) <= tol, $"entry {i}: expected {ea[i]}, got {aa[i]}");
        }
    }
}
