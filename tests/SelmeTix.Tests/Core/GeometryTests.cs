/*
 * Tests the double and float variants of boxes, spheres, planes and cubic Bézier curves against
 * exact values or Near tolerances. One test walks through merging, containment, ray–sphere and
 * ray–plane hits and curve evaluation. The others cover how empty boxes and spheres merge,
 * transform, intersect and measure distance. They also cover when plane rays and lines hit or miss
 * and how points project onto a plane.
 */
using Xunit;

namespace SelmeTix.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void BoundsMergeContainIntersectAndEvaluate()
        {
            // Starting from Empty, the two points leave min (-1, -2, 0) and max (1, 4, 3), their
            // component-wise extremes, so Empty contributes nothing.
            Box3DD box = Box3DD.Empty;
            box.Merge(new Vec3DD(1, -2, 3));
            box.Merge(new Vec3DD(-1, 4, 0));
            Near.Eq(new Vec3DD(-1, -2, 0), box.m_min);
            Near.Eq(new Vec3DD(1, 4, 3), box.m_max);
            Assert.True(box.IsIn(new Vec3DD(0, 0, 0)));
            Assert.False(box.IsIn(new Vec3DD(0, 5, 0)));
            // A box built from a centre and 5 spans 5 on either side, so merging it moves the
            // minimum to (-5, -5, -5).
            var other = new Box3DD(new Vec3DD(0, 0, 0), 5);
            box.Merge(ref other);
            Near.Eq(new Vec3DD(-5, -5, -5), box.m_min);

            Box3DF boxF = Box3DF.Empty;
            boxF.Merge(new Vec3DF(1, -2, 3));
            boxF.Merge(new Vec3DF(-1, 4, 0));
            Assert.True(boxF.IsIn(new Vec3DF(0, 0, 0)));
            Assert.False(boxF.IsIn(new Vec3DF(2, 0, 0)));

            var orig = new Vec3DD(0, 0, -5);
            var dir = new Vec3DD(0, 0, 1);
            // From z = -5 heading along +z, the unit sphere at the origin is entered at z = -1 and
            // left at z = 1, giving t0 = 4 and t1 = 6.
            Assert.True(new Sphere3DD(new Vec3DD(), 1).Intersect(ref orig, ref dir, out double t0, out double t1));
            Assert.Equal(4.0, t0);
            Assert.Equal(6.0, t1);
            var origF = new Vec3DF(0, 0, -5);
            var dirF = new Vec3DF(0, 0, 1);
            Assert.True(new Sphere3DF(new Vec3DF(), 1).Intersect(ref origF, ref dirF, out float f0, out float f1));
            Assert.Equal(4f, f0);
            Assert.Equal(6f, f1);

            // The coefficients describe y - 2 = 0, and GetDistance is signed: 5 - 2 = 3 at y = 5,
            // and -2 at the origin for the float plane.
            var plane = new PlaneD(0, 1, 0, -2);
            Assert.Equal(3.0, plane.GetDistance(new Vec3DD(7, 5, 7)));
            Vec3DD pos = new Vec3DD(), up = new Vec3DD(0, 1, 0), hit = new Vec3DD();
            Assert.True(plane.IntersectRay(ref pos, ref up, ref hit));
            Near.Eq(new Vec3DD(0, 2, 0), hit);
            var planeF = new PlaneF(0, 1, 0, -2);
            Vec3DF posF = new Vec3DF(), upF = new Vec3DF(0, 1, 0), hitF = new Vec3DF();
            Assert.Equal(-2f, planeF.GetDistance(posF));
            Assert.True(planeF.IntersectRay(ref posF, ref upF, ref hitF));
            Near.Eq(new Vec3DF(0, 2, 0), hitF);

            // At t = 0.5 the cubic weights are 1/8, 3/8, 3/8 and 1/8, so x = 3/8·8 + 1/8·8 = 4 and
            // y = 3/8·8 + 3/8·8 = 6.
            var curve = new Bezier3DD(new Vec3DD(0, 0, 0), new Vec3DD(0, 8, 0), new Vec3DD(8, 8, 0), new Vec3DD(8, 0, 0));
            Near.Eq(new Vec3DD(0, 0, 0), curve.Eval(0));
            Near.Eq(new Vec3DD(4, 6, 0), curve.Eval(0.5));
            Near.Eq(new Vec3DD(8, 0, 0), curve.Eval(1));
            var curveF = new Bezier3DF(new Vec3DF(0, 0, 0), new Vec3DF(0, 8, 0), new Vec3DF(8, 8, 0), new Vec3DF(8, 0, 0));
            Near.Eq(new Vec3DF(4, 6, 0), curveF.Eval(0.5f));
        }

        [Fact]
        public void EmptyBoxesAndSpheresFollowTheirRules()
        {
            var box = new Box3DD(new Vec3DD(0, 0, 0), 1);
            Box3DD empty = Box3DD.Empty;
            // Merging Empty into a box leaves the box unchanged, and merging a box into Empty
            // yields that box.
            box.Merge(ref empty);
            Near.Eq(new Vec3DD(-1, -1, -1), box.m_min);
            empty.Merge(ref box);
            Near.Eq(new Vec3DD(1, 1, 1), empty.m_max);
            Assert.True(Box3DD.Empty.IsEmpty);
            // Transforming an empty box keeps it empty rather than producing a translated box.
            Assert.True((Box3DD.Empty * Matrix44D.CreateTranslation(1, 1, 1)).IsEmpty);

            Vec3DD orig = new Vec3DD(0, 0, -5), dir = new Vec3DD(0, 0, 1), aside = new Vec3DD(0, 3, -5);
            Assert.False(Sphere3DD.Empty.Intersect(ref orig, ref dir, out _, out _));
            // A ray running at y = 3 passes beside the unit sphere and misses.
            Assert.False(new Sphere3DD(new Vec3DD(), 1).Intersect(ref aside, ref dir, out _, out _));
            // GetDistance gives 0 for Empty and for a point inside the sphere; for (0, 3, 0) it
            // gives the gap to the surface, 3 - 1 = 2.
            Assert.Equal(0.0, Sphere3DD.Empty.GetDistance(orig));
            Assert.Equal(0.0, new Sphere3DD(new Vec3DD(), 1).GetDistance(new Vec3DD(0.5, 0, 0)));
            Assert.Equal(2.0, new Sphere3DD(new Vec3DD(), 1).GetDistance(new Vec3DD(0, 3, 0)));
            var b = new Box3DD(new Vec3DD(0, 0, 0), new Vec3DD(2, 2, 2));
            // The radius is the box's half-diagonal, √(1 + 1 + 1) = √3.
            Near.Eq(System.Math.Sqrt(3), new Sphere3DD(ref b).m_radius);
        }

        [Fact]
        public void PlaneRaysHeadingAwayOrParallelMiss()
        {
            var plane = new PlaneD(0, 1, 0, -2);
            Vec3DD above = new Vec3DD(0, 5, 0), up = new Vec3DD(0, 1, 0), down = new Vec3DD(0, -1, 0),
                side = new Vec3DD(1, 0, 0), hit = new Vec3DD();
            // From y = 5 the plane y = 2 lies below, so the upward and the sideways rays miss and
            // only the downward ray hits.
            Assert.False(plane.IntersectRay(ref above, ref up, ref hit));
            Assert.False(plane.IntersectRay(ref above, ref side, ref hit));
            Assert.True(plane.IntersectRay(ref above, ref down, ref hit));
            Near.Eq(new Vec3DD(0, 2, 0), hit);
            // A line also takes the hit behind its origin.
            Assert.True(plane.IntersectLine(ref above, ref up, ref hit));
            Near.Eq(new Vec3DD(0, 2, 0), hit);

            Vec3DD a = new Vec3DD(0, 2, 0), b = new Vec3DD(1, 2, 0), c = new Vec3DD(0, 2, 1);
            // Three points with y = 2 give the plane y = 2; only the size of the distance is
            // checked, not its sign.
            var fromPoints = new PlaneD(ref a, ref b, ref c);
            Near.Eq(0.0, fromPoints.GetDistance(new Vec3DD(5, 2, -3)));
            Near.Eq(3.0, System.Math.Abs(fromPoints.GetDistance(new Vec3DD(5, 5, -3))));
            Near.Eq(new Vec3DD(0, 2, 0), plane.Project(ref above));
            // A normal that is not of unit length projects onto the plane too.
            Near.Eq(new Vec3DD(0, 2, 0), new PlaneD(0, 2, 0, -4).Project(ref above));
            Vec3DF aboveF = new Vec3DF(0, 5, 0);
            Near.Eq(new Vec3DF(0, 2, 0), new PlaneF(0, 2, 0, -4).Project(ref aboveF));
        }
    }
}
