/*
 * Checks the float, double and integer vectors, the 4x4 matrices and the quaternions against
 * values worked by hand, mostly through Near.Eq and otherwise through exact equality. Matrices act
 * on row vectors, so in a product the left matrix applies first. Each rotation is built several
 * ways (matrix, quaternion, axis and angle, yaw-pitch-roll) and the results are compared with each
 * other. Float results are widened to double so they can reuse the same expected values.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace SelmeTix.Tests
{
    public class MathTests
    {
        /// <summary>
        /// A quarter turn in radians; its sine is 1 and its cosine 0, which keeps the hand-worked
        /// rotation results whole numbers.
        /// </summary>
        private const double HalfPi = Math.PI / 2;

        [Fact]
        public void VectorsGiveLengthDotCrossNormalizeAndDistance()
        {
            // A 3-4-5 triangle: the length is sqrt(9 + 16) = 5, the dot with (1, 2) is 3 + 8 = 11,
            // the unit vector is (0.6, 0.8), and the distance to the origin is the length again.
            var v2 = new Vec2DF(3, 4);
            Assert.Equal(5f, v2.Length);
            Assert.Equal(11f, Vec2DF.Dot(v2, new Vec2DF(1, 2)));
            Assert.True(new Vec2DF(0.6f, 0.8f) == v2.Normalize());
            Assert.Equal(5f, v2.GetDistance(new Vec2DF(0, 0)));

            // For (1, 2, 3) and (4, 5, 6), the dot (here the ^ operator) is 4 + 10 + 18 = 32 and
            // the cross is (12 - 15, 12 - 6, 5 - 8) = (-3, 6, -3). (2, 3, 6) has length sqrt(4 + 9
            // + 36) = 7, and (1, 5, 7) lies (0, 3, 4) away, at distance 5.
            Vec3DF af = new Vec3DF(1, 2, 3), bf = new Vec3DF(4, 5, 6);
            Assert.Equal(32f, af ^ bf);
            Near.Eq(new Vec3DF(-3, 6, -3), Vec3DF.Cross(af, bf));
            Assert.Equal(7f, new Vec3DF(2, 3, 6).Length);
            Near.Eq(new Vec3DF(2f / 7, 3f / 7, 6f / 7), new Vec3DF(2, 3, 6).Normalize());
            Assert.Equal(5f, af.GetDistance(new Vec3DF(1, 5, 7)));

            // The double type writes the cross product as the | operator, with the same numbers.
            Vec3DD ad = new Vec3DD(1, 2, 3), bd = new Vec3DD(4, 5, 6);
            Assert.Equal(32.0, Vec3DD.Dot(ad, bd));
            Near.Eq(new Vec3DD(-3, 6, -3), ad | bd);
            Near.Eq(new Vec3DD(2.0 / 7, 3.0 / 7, 6.0 / 7), new Vec3DD(2, 3, 6).Normalize());
            Assert.Equal(5.0, ad.GetDistance(new Vec3DD(1, 5, 7)));

            // Integer vectors give exact results, but Length comes back as a float; the squared
            // distance 0 + 9 + 16 = 25 needs no root.
            Vec3DI ai = new Vec3DI(1, 2, 3), bi = new Vec3DI(4, 5, 6);
            Assert.Equal(32, Vec3DI.Dot(ai, bi));
            Assert.True(new Vec3DI(-3, 6, -3) == (ai | bi));
            Assert.Equal(7f, new Vec3DI(2, 3, 6).Length);
            Assert.Equal(25, ai.GetSquaredDistance(new Vec3DI(1, 5, 7)));

            // (1, 2, 2, 4) has length sqrt(1 + 4 + 4 + 16) = 5, so its dot with all ones is 9 and
            // its unit vector is each component over 5. The cross of UnitX and UnitY is pinned to
            // (1, 0, 0, -1), and new Vec4DF(0) is the zero vector.
            var f4 = new Vec4DF(1, 2, 2, 4);
            Assert.Equal(5f, f4.Length);
            Assert.Equal(9f, f4 ^ Vec4DF.One);
            Assert.True(new Vec4DF(0.2f, 0.4f, 0.4f, 0.8f) == f4.Normalize());
            Assert.True(new Vec4DF(1, 0, 0, -1) == Vec4DF.Cross(Vec4DF.UnitX, Vec4DF.UnitY));
            Assert.Equal(5f, new Vec4DF(0).GetDistance(f4));

            var d4 = new Vec4DD(1, 2, 2, 4);
            Assert.Equal(5.0, d4.Length);
            Assert.Equal(9.0, Vec4DD.Dot(d4, Vec4DD.One));
            Assert.True(new Vec4DD(0.2, 0.4, 0.4, 0.8) == d4.Normalize());
            Assert.True(new Vec4DD(1, 0, 0, -1) == (Vec4DD.UnitX | Vec4DD.UnitY));
            Assert.Equal(5.0, new Vec4DD(0).GetDistance(d4));
        }

        [Fact]
        public void MatricesRotateTranslateScaleInvertAndRoundTripQuaternions()
        {
            // Row vectors: scale, then rotate a quarter turn about Z, then move.
            Matrix44D m = Matrix44D.CreateScale(2, 3, 4) * Matrix44D.CreateRotationZ(HalfPi) * Matrix44D.CreateTranslation(10, 20, 30);
            // Tracing (1, 0, 1): the scale gives (2, 0, 4), the quarter turn takes x onto y to
            // give (0, 2, 4), and the move gives (10, 22, 34).
            Near.Eq(new Vec3DD(10, 22, 34), new Vec3DD(1, 0, 1) * m);
            Near.Eq(Matrix44D.Identity, m * m.Invert());
            // Rotation and translation each have determinant 1, so only the scale counts: 2 * 3 *
            // 4 = 24.
            Near.Eq(24.0, m.Determinant());

            // The float matrix repeats the same build, transforming through the static Transform
            // and inverting through ref and out parameters. Its product is widened to double so it
            // can be compared with the double identity.
            Matrix44F mf = Matrix44F.CreateScale(2, 3, 4) * Matrix44F.CreateRotationZ((float)HalfPi) * Matrix44F.CreateTranslation(10, 20, 30);
            Near.Eq(new Vec3DF(10, 22, 34), Matrix44F.Transform(mf, new Vec3DF(1, 0, 1)));
            Matrix44F.Invert(ref mf, out Matrix44F inv);
            Near.Eq(Matrix44D.Identity, new Matrix44D(mf * inv));

            // A matrix built from a quaternion turns vectors the way the quaternion does, and the
            // quaternion comes back out of the matrix.
            QuaternionD q = QuaternionD.CreateFromYawPitchRoll(0.3, -0.7, 1.1);
            var md = new Matrix44D(q);
            var v = new Vec3DD(1, -2, 3);
            // A row vector times the quaternion's matrix must equal the vector rotated by the
            // quaternion directly.
            Near.Eq(q * v, v * md);
            // The way back takes a float matrix, so the double matrix is narrowed before the
            // quaternion is rebuilt.
            Near.Eq(q, QuaternionD.CreateFromRotationMatrix(new Matrix44F(md)));
            // The float Quaternion builds through an out parameter. Its matrix, and the identity
            // transformed by it, must both equal the double matrix made from the same angles.
            Quaternion.CreateFromYawPitchRoll(0.3f, -0.7f, 1.1f, out Quaternion qf);
            Near.Eq(md, new Matrix44D(new Matrix44F(qf)));
            Near.Eq(md, new Matrix44D(Matrix44F.Transform(Matrix44F.Identity, qf)));
        }

        [Fact]
        public void ScalarsOnTheLeftAndFrustumsWorkOnRowVectors()
        {
            Near.Eq(new Matrix44D(5) - Matrix44D.Identity, 5.0 - Matrix44D.Identity);
            Near.Eq(new Matrix44D(2), 8.0 / new Matrix44D(4));
            Near.Eq(new Matrix44D(new Matrix44F(5) - Matrix44F.Identity), new Matrix44D(5f - Matrix44F.Identity));
            Near.Eq(new Matrix44D(2), new Matrix44D(8f / new Matrix44F(4)));

            // An off-center frustum maps its near corners to -1 and 1 and its far plane to depth 1.
            Matrix44D.CreateFrustum(0, 2, 0, 2, 1, 3, out Matrix44D frustum);
            Near.Eq(new Vec3DD(1, 1, -1), Matrix44D.Project(frustum, new Vec3DD(2, 2, -1)));
            Near.Eq(new Vec3DD(-1, -1, 1), Matrix44D.Project(Matrix44D.CreateFrustum(0, 2, 0, 2, 1, 3), new Vec3DD(0, 0, -3)));
            Near.Eq(new Vec3DF(1, 1, -1), Matrix44F.Project(Matrix44F.CreateFrustum(0, 2, 0, 2, 1, 3), new Vec3DF(2, 2, -1)));
        }

        [Fact]
        public void QuaternionsBuildConcatenateSlerpAndTransform()
        {
            // Yaw turns +Z toward +X.
            Near.Eq(new Vec3DD(1, 0, 0), QuaternionD.CreateFromYawPitchRoll(HalfPi, 0, 0) * new Vec3DD(0, 0, 1));

            QuaternionD aboutZ = QuaternionD.CreateFromAxisAngle(Vec3DF.UnitZ, HalfPi);
            QuaternionD aboutX = QuaternionD.CreateFromAxisAngle(Vec3DF.UnitX, HalfPi);
            Near.Eq(new Vec3DD(0, 1, 0), aboutZ.TransformVector(new Vec3DD(1, 0, 0)));
            // value1 first, then value2: X -> Y -> Z.
            Near.Eq(new Vec3DD(0, 0, 1), QuaternionD.Concatenate(aboutZ, aboutX) * new Vec3DD(1, 0, 0));
            // The * operator composes in the same order as Concatenate.
            Near.Eq(new Vec3DD(0, 0, 1), (aboutZ * aboutX) * new Vec3DD(1, 0, 0));

            // Halfway from no turn to a quarter turn about Z is an eighth turn about Z, and Slerp
            // keeps the result at unit length.
            QuaternionD half = QuaternionD.Slerp(QuaternionD.Identity, aboutZ, 0.5);
            Near.Eq(QuaternionD.CreateFromAxisAngle(Vec3DF.UnitZ, HalfPi / 2), half);
            Near.Eq(1.0, half.Length);

            Quaternion.CreateFromYawPitchRoll(0.3f, -0.7f, 1.1f, out Quaternion qf);
            QuaternionD qd = QuaternionD.CreateFromYawPitchRoll(0.3, -0.7, 1.1);
            Near.Eq(qd, new QuaternionD(qf.x, qf.y, qf.z, qf.w));
        }

        /// <summary>
        /// Each axis has unit length, for example 0.48² + 0.6² + 0.64² = 0.2304 + 0.36 + 0.4096 =
        /// 1. At 2.5 radians the diagonal entry for an axis component a is about -0.80 + 1.80a², so
        /// the 0.8 component wins: x in the first row, y in the second, z in the third.
        /// </summary>
        [Theory]
        [InlineData(0.8, 0.6, 0, 2.5)]
        [InlineData(0, 0.8, 0.6, 2.5)]
        [InlineData(0.6, 0, 0.8, 2.5)]
        [InlineData(0.48, 0.6, 0.64, 0.5)]
        public void RotationMatricesGiveBackQuaternionAndAxisAngleInEveryBranch(double ax, double ay, double az, double angle)
        {
            // At 2.5 radians the trace is negative and the largest diagonal entry picks the
            // branch; at 0.5 the trace branch is taken.
            var unit = new Vec3DD(ax, ay, az);
            Matrix44D m = Matrix44D.CreateFromAxisAngle(unit, angle);
            QuaternionD q = QuaternionD.CreateFromRotationMatrix(new Matrix44F(m));
            // q and -q are the same rotation. Flipping to w >= 0 matches CreateFromAxisAngle,
            // whose w is cos(angle / 2) and is positive for both 2.5 and 0.5.
            if (q.w < 0)
                q = QuaternionD.Multiply(q, -1);
            Near.Eq(QuaternionD.CreateFromAxisAngle(new Vec3DF(unit), angle), q);
            Near.Eq(angle, m.ToAxisAngle(out Vec3DD axis));
            Near.Eq(unit, axis);
            Near.Eq(angle, new Matrix44F(m).ToAxisAngle(out Vec3DF axisF));
            Near.Eq(new Vec3DF(unit), axisF);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void AxisRotationsAgreeWithAxisAngleAndQuaternion(int axisIndex)
        {
            var unitD = new Vec3DD();
            // The indexer sets one component, so index 0, 1 or 2 gives the X, Y or Z unit axis;
            // the two arrays below are indexed the same way.
            unitD[axisIndex] = 1;
            var unitF = new Vec3DF(unitD);
            Matrix44D expected = new Matrix44D(QuaternionD.CreateFromAxisAngle(unitF, 0.7));
            Matrix44D[] d = { Matrix44D.CreateRotationX(0.7), Matrix44D.CreateRotationY(0.7), Matrix44D.CreateRotationZ(0.7) };
            Matrix44F[] f = { Matrix44F.CreateRotationX(0.7f), Matrix44F.CreateRotationY(0.7f), Matrix44F.CreateRotationZ(0.7f) };
            Near.Eq(expected, d[axisIndex]);
            Near.Eq(expected, new Matrix44D(f[axisIndex]));
            Near.Eq(expected, Matrix44D.CreateFromAxisAngle(unitD, 0.7));
            Near.Eq(expected, new Matrix44D(Matrix44F.CreateFromAxisAngle(unitF, 0.7f)));
        }

        [Fact]
        public void QuaternionBlendsTakeTheShortArcAndInverseUndoes()
        {
            QuaternionD a = QuaternionD.CreateFromAxisAngle(Vec3DF.UnitZ, 0.4);
            // Negating keeps b's rotation but makes the dot of a and b negative. The blends land
            // on the 0.7 turn, halfway between 0.4 and 1.0, only by taking the short arc.
            QuaternionD b = QuaternionD.Multiply(QuaternionD.CreateFromAxisAngle(Vec3DF.UnitZ, 1.0), -1);
            QuaternionD mid = QuaternionD.CreateFromAxisAngle(Vec3DF.UnitZ, 0.7);
            Near.Eq(mid, QuaternionD.Slerp(a, b, 0.5));
            Near.Eq(mid, QuaternionD.Lerp(a, b, 0.5));

            QuaternionD q = QuaternionD.CreateFromYawPitchRoll(0.3, -0.7, 1.1);
            var v = new Vec3DD(1, -2, 3);
            // Inverse undoes q on a vector, q divided by itself is the identity, and the power 0.5
            // halves the 0.4 turn to 0.2.
            Near.Eq(v, QuaternionD.Inverse(q) * (q * v));
            Near.Eq(QuaternionD.Identity, QuaternionD.Divide(q, q));
            Near.Eq(QuaternionD.CreateFromAxisAngle(Vec3DF.UnitZ, 0.2), QuaternionD.Power(a, 0.5));
            Near.Eq(0.4, a.ToAxisAngle(out Vec3DD axis));
            Near.Eq(new Vec3DD(0, 0, 1), axis);
            // No rotation has no axis of its own; UnitY stands in, as for a matrix.
            Near.Eq(0.0, QuaternionD.Identity.ToAxisAngle(out Vec3DD identityAxis));
            Near.Eq(Vec3DD.UnitY, identityAxis);
        }

        [Fact]
        public void ZeroVectorsNormalizeToZero()
        {
            // A zero vector has no direction; normalizing it gives zero back instead of a division
            // by a zero length.
            Assert.True(new Vec3DF() == new Vec3DF().Normalize());
            Near.Eq(new Vec3DD(), new Vec3DD().Normalize());
            Assert.True(new Vec4DF() == new Vec4DF().Normalize());
            var v = new Vec2DF(0, 0);
            Assert.Equal(0f, v.SelfNormalize());
            Assert.True(new Vec2DF(0, 0) == v);
        }

        [Fact]
        public void NearlyEqualVectorsAreOneKeyAndRandomVectorsDiffer()
        {
            // 1.00005 differs from 1 by 0.00005, yet the set finds it, so equality and hashing
            // treat that close a vector as the same key.
            Assert.Contains(new Vec3DF(1.00005f, 2, 3), new HashSet<Vec3DF> { new Vec3DF(1, 2, 3) });
            Assert.Contains(new Vec3DD(1.00005, 2, 3), new HashSet<Vec3DD> { new Vec3DD(1, 2, 3) });
            Assert.NotEqual(Vec2DF.Random(1), Vec2DF.Random(1));
        }
    }
}
