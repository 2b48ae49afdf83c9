using System;
using SelmeTix;
using Xunit;

namespace SelmeTix.Tests
{
    public class MathTests
    {
        [Fact]
        public void ColorClampLimitsToUnitRange()
        {
            var c = new ColorF(2.0f, -1.0f, 0.5f, 1.5f);
            c.Clamp();
            Assert.Equal(1.0f, c.r);
            Assert.Equal(0.0f, c.g);
            Assert.Equal(0.5f, c.b);
        }
    }
}
