/*
 * Writes one value of each vector, quaternion and matrix type through the BinaryWriter extensions.
 * It checks the total byte count, then reads the values back in the same order through the
 * BinaryReader extensions and compares them. The matrices are read back as rows of four-component
 * vectors rather than as matrices.
 */
using System.IO;
using Xunit;

namespace SelmeTix.Tests
{
    public class BinaryExtensionsTests
    {
        [Fact]
        public void VectorsQuaternionsAndMatricesRoundTripThroughBinaryStreams()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new Vec2DF(1, 2));
            w.Write(new Vec3DF(3, 4, 5));
            w.Write(new Vec4DF(6, 7, 8, 9));
            w.Write(new Vec3DD(1.5, 2.5, 3.5));
            w.Write(new Vec4DD(4.5, 5.5, 6.5, 7.5));
            w.Write(new Vec2DI(-1, 2));
            w.Write(new Vec3DI(3, -4, 5));
            w.Write(new Vec4DI(6, 7, -8, 9));
            w.Write(new Quaternion(0.1f, 0.2f, 0.3f, 0.4f));
            w.Write(new QuaternionD(0.5, 0.6, 0.7, 0.8));
            w.Write(Matrix44F.CreateTranslation(1, 2, 3));
            w.Write(Matrix44D.CreateTranslation(4, 5, 6));
            w.Flush();
            // Each float or int component takes 4 bytes and each double 8. For example, Vec2DF is
            // 2×4=8 bytes, Vec4DD is 4×8=32 and Matrix44D is 16×8=128.
            Assert.Equal(8 + 12 + 16 + 24 + 32 + 8 + 12 + 16 + 16 + 32 + 64 + 128, ms.Length);

            ms.Position = 0;
            var r = new BinaryReader(ms);
            Assert.True(new Vec2DF(1, 2) == r.ReadVec2DF());
            Assert.True(new Vec3DF(3, 4, 5) == r.ReadVec3DF());
            Assert.True(new Vec4DF(6, 7, 8, 9) == r.ReadVec4DF());
            Assert.True(new Vec3DD(1.5, 2.5, 3.5) == r.ReadVec3DD());
            Assert.True(new Vec4DD(4.5, 5.5, 6.5, 7.5) == r.ReadVec4DD());
            Assert.True(new Vec2DI(-1, 2) == r.ReadVec2DI());
            Assert.True(new Vec3DI(3, -4, 5) == r.ReadVec3DI());
            // The int vector and the float quaternion are compared component by component instead
            // of with ==.
            Vec4DI i4 = r.ReadVec4DI();
            Assert.Equal(new[] { 6, 7, -8, 9 }, new[] { i4.x, i4.y, i4.z, i4.w });
            Quaternion q = r.ReadQuaternion();
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f }, new[] { q.x, q.y, q.z, q.w });
            Near.Eq(new QuaternionD(0.5, 0.6, 0.7, 0.8), r.ReadQuaternionD(default(QuaternionD)), 0);

            // Matrices are written row by row, so the translation comes at entries 12-14.
            var mf = new Vec4DF[4];
            // This reading works only if a Matrix44F is stored as exactly four consecutive Vec4DF
            // values.
            for (int i = 0; i < 4; i++)
                mf[i] = r.ReadVec4DF();
            Assert.True(new Vec4DF(1, 2, 3, 1) == mf[3]);
            var md = new Vec4DD[4];
            for (int i = 0; i < 4; i++)
                md[i] = r.ReadVec4DD();
            // The first row of a translation matrix is the identity row (1,0,0,0).
            Assert.True(new Vec4DD(1, 0, 0, 0) == md[0]);
            Assert.True(new Vec4DD(4, 5, 6, 1) == md[3]);
            // The position matching the length shows that the reads used exactly the bytes that
            // were written, with nothing left over.
            Assert.Equal(ms.Length, ms.Position);
        }
    }
}
