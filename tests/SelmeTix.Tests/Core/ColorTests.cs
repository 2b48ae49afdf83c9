/*
 * Checks the colour types by exact equality or, through Near, within a tolerance. It covers ColorB
 * byte arithmetic and ColorF arithmetic, clamping and conversion to bytes. It also covers RGB–HSV
 * round trips in all six hue sectors and in the black and gray branches, and RGBE encoding into a
 * float or byte colour and decoding back.
 */
using Xunit;

namespace SelmeTix.Tests
{
    public class ColorTests
    {
        [Fact]
        public void ColorsAddMultiplyClampConvertAndEncode()
        {
            Assert.True(new ColorB(11, 22, 33, 44) == new ColorB(10, 20, 30, 40) + new ColorB(1, 2, 3, 4));
            // Byte channels wrap rather than saturate: 200 + 100 = 300 becomes 44 and 1 + 255
            // becomes 0, while alpha 255 + 0 stays 255.
            Assert.True(new ColorB(44, 0, 6, 255) == new ColorB(200, 1, 3, 255) + new ColorB(100, 255, 3, 0));
            Assert.True(new ColorF(0.25f, 0.25f, 0.5f, 1) == new ColorF(0.5f, 0.25f, 1, 1) * new ColorF(0.5f, 1, 0.5f, 1));
            // The three-argument ColorF has alpha 1, so the difference has alpha 1 - 0 = 1.
            Assert.True(new ColorF(0.75f, 0.5f, 0) - new ColorF(0.25f, 0.25f, 0, 0) == new ColorF(0.5f, 0.25f, 0, 1));
            // Float to byte scales by 255 and clamps: 0.5 gives 127.5, kept as 127, -3 gives 0 and
            // the default alpha 1 gives 255.
            Assert.Equal(new ColorB(255, 127, 0, 255).rgba, new ColorB(new ColorF(1, 0.5f, -3)).rgba);

            var c = new ColorF(2.0f, -1.0f, 0.5f, 1.5f);
            c.Clamp();
            Assert.True(new ColorF(1, 0, 0.5f, 1) == c);

            var orange = new ColorF(1, 0.5f, 0);
            Near.Eq(new Vec3DF(30, 1, 1), ColorF.RGBtoHSV(ref orange));
            var hsv = new Vec3DF(30, 1, 1);
            Assert.True(orange == ColorF.HSVtoRGB(ref hsv));

            var rgb = new Vec3DF(3, 1.5f, 0.75f);
            ColorF rgbe = ColorF.EncodeToRGBE(ref rgb);
            // The shared exponent is 2, so every channel is divided by 4: 3 becomes 0.75, 1.5
            // becomes 0.375 and 0.75 becomes 0.1875.
            Near.Eq(new Vec3DF(0.75f, 0.375f, 0.1875f), new Vec3DF(rgbe.r, rgbe.g, rgbe.b));
            Near.Eq(rgb, ColorF.DecodeFromRGBE(ref rgbe));
            // The byte form quantizes mantissas and exponent, hence the looser 0.02 tolerance.
            Near.Eq(rgb, ColorB.DecodeFromRGBE(ColorB.EncodeToRGBE(ref rgb)), 0.02);
        }

        [Theory]
        [InlineData(1, 0.25f, 0, 15)]
        [InlineData(0.75f, 1, 0, 75)]
        [InlineData(0, 1, 0.25f, 135)]
        [InlineData(0, 0.75f, 1, 195)]
        [InlineData(0.25f, 0, 1, 255)]
        [InlineData(1, 0, 0.75f, 315)]
        public void HsvRoundTripsInEverySector(float r, float g, float b, float hue)
        {
            var rgb = new ColorF(r, g, b);
            Vec3DF hsv = ColorF.RGBtoHSV(ref rgb);
            Near.Eq(new Vec3DF(hue, 1, 1), hsv);
            Assert.True(rgb == ColorF.HSVtoRGB(ref hsv));
        }

        [Fact]
        public void BlackGrayAndDimColorsTakeTheirOwnBranches()
        {
            var black = new ColorF(0, 0, 0);
            // Black reports hue -1, while a gray with zero saturation reports hue 0.
            Assert.Equal(-1f, ColorF.RGBtoHSV(ref black).x);
            var grayRgb = new ColorF(0.4f, 0.4f, 0.4f);
            Assert.Equal(0f, ColorF.RGBtoHSV(ref grayRgb).x);
            var none = new Vec3DF(0, 0, 0);
            Assert.True(none == ColorB.DecodeFromRGBE(ColorB.EncodeToRGBE(ref none)));
            ColorF blackRgbe = ColorF.EncodeToRGBE(ref none);
            Assert.True(none == ColorF.DecodeFromRGBE(ref blackRgbe));
            var gray = new Vec3DF(123, 0, 0.4f);
            // With saturation 0 the hue, 123 here, has no effect and every channel takes the value
            // 0.4.
            Assert.True(new ColorF(0.4f, 0.4f, 0.4f) == ColorF.HSVtoRGB(ref gray));

            // Below 1 the shared exponent is negative.
            var dim = new Vec3DF(0.3f, 0.1f, 0.05f);
            ColorF rgbe = ColorF.EncodeToRGBE(ref dim);
            Assert.True(rgbe.a < 128f / 255f);
            Near.Eq(dim, ColorF.DecodeFromRGBE(ref rgbe));
            Near.Eq(dim, ColorB.DecodeFromRGBE(ColorB.EncodeToRGBE(ref dim)), 0.005);
        }
    }
}
