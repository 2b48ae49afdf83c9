using System;
using System.Runtime.InteropServices;

namespace SelmeTix
{
    /// <summary>
    /// 32-bit float color (0-1)
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorF
    {
        /// <summary>
        /// Creates a 32-bit RGBA color
        /// </summary>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        public ColorF(float r, float g, float b)
        {
            // Alpha defaults to 1 (opaque) when only RGB is given.
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = 1f;
        }

        /// <summary>
        /// Creates a 32-bit RGBA color
        /// </summary>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        /// <param name="a">Alpha</param>
        public ColorF(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Creates a 32-bit RGBA color
        /// </summary>
        /// <param name="gray">Gray</param>
        /// <param name="a">Alpha</param>
        public ColorF(float gray, float a)
        {
            this.r = gray;
            this.g = gray;
            this.b = gray;
            this.a = a;
        }

        /// <summary>
        /// Creates a 32-bit RGBA color
        /// </summary>
        /// <param name="gray">Gray</param>
        public ColorF(float gray)
        {
            this.r = gray;
            this.g = gray;
            this.b = gray;
            // Unlike the two-argument form, this one also sets alpha to gray, so ColorF(0.5f) is
            // half transparent.
            this.a = gray;
        }

        /// <summary>
        /// Creates a 32-bit RGBA color from a ColorB (0-255)
        /// </summary>
        /// <param name="clr">Color</param>
        public ColorF(ColorB clr)
        {
            // 0.003921569 is 1/255, so a ColorB channel of 255 maps to 1.0 and 128 maps to about
            // 0.502.
            this.r = 0.003921569f * clr.r;
            this.g = 0.003921569f * clr.g;
            this.b = 0.003921569f * clr.b;
            this.a = 0.003921569f * clr.a;
        }

        /// <summary>
        /// Creates a 32-bit RGBA color from a Vec3DD clr
        /// </summary>
        /// <param name="clr">Vector</param>
        /// <param name="a">Alpha</param>
        public ColorF(ref Vec3DD clr, float a)
        {
            // The double components are narrowed to float, so precision beyond float is lost.
            this.r = (float)clr.x;
            this.g = (float)clr.y;
            this.b = (float)clr.z;
            this.a = a;
        }

        /// <summary>
        /// Verifies equality with another Color
        /// </summary>
        /// <param name="obj">Color to compare</param>
        /// <returns>If v2 is equal to this</returns>
        public override bool Equals(object obj)
        {
            if (obj is ColorF)
            {
                ColorF clr = (ColorF)obj;
                return Equals(ref clr);
            }

            // Any non-ColorF object falls back to ValueType equality, which returns false for a
            // different type.
            return base.Equals(obj);
        }

        /// <summary>
        /// Verifies equality with another Color
        /// </summary>
        /// <param name="clr">The Color to compare</param>
        /// <returns>If v2 is equal to this</returns>
        public bool Equals(ref ColorF clr)
        {
            // Components match within 0.0001, so colors that differ only by rounding compare equal
            // under == as well.
            return
                System.Math.Abs(r - clr.r) <= 0.0001f &&
                System.Math.Abs(g - clr.g) <= 0.0001f &&
                System.Math.Abs(b - clr.b) <= 0.0001f &&
                System.Math.Abs(a - clr.a) <= 0.0001f;
        }

        /// <summary>
        /// Creates the hash value of the Color
        /// </summary>
        /// <returns>The hash representing this Color</returns>
        public override int GetHashCode()
        {
            // Equals uses a tolerance, so colors that compare equal must share one hash code.
            return 0;
        }

        /// <summary>
        /// Adds two Colors together
        /// </summary>
        /// <param name="clr1">First Vector</param>
        /// <param name="clr2">Second Vector</param>
        /// <returns>Color</returns>
        public static ColorF operator +(ColorF clr1, ColorF clr2)
        {
            return new ColorF(
                clr1.r + clr2.r,
                clr1.g + clr2.g,
                clr1.b + clr2.b,
                clr1.a + clr2.a);
        }

        /// <summary>
        /// Subtracts one Color from another
        /// </summary>
        /// <param name="clr1">First Vector</param>
        /// <param name="clr2">Vector to Subtract</param>
        /// <returns>Color</returns>
        public static ColorF operator -(ColorF clr1, ColorF clr2)
        {
            return new ColorF(
                clr1.r - clr2.r,
                clr1.g - clr2.g,
                clr1.b - clr2.b,
                clr1.a - clr2.a);
        }

        /// <summary>
        /// Multiplies one color by another
        /// </summary>
        /// <param name="clr1">First Color</param>
        /// <param name="clr2">Vector to Multiply By</param>
        /// <returns>Vector</returns>
        public static ColorF operator *(ColorF clr1, ColorF clr2)
        {
            return new ColorF(
                clr1.r * clr2.r,
                clr1.g * clr2.g,
                clr1.b * clr2.b,
                clr1.a * clr2.a);
        }

        /// <summary>
        /// Check if two Colors are equal
        /// </summary>
        /// <param name="clr1">Color</param>
        /// <param name="clr2">Color</param>
        /// <returns>Bool</returns>
        public static bool operator ==(ColorF clr1, ColorF clr2)
        {
            return clr1.Equals(ref clr2);
        }

        /// <summary>
        /// Checks if two Colors do not match
        /// </summary>
        /// <param name="clr1">First Color</param>
        /// <param name="clr2">Second Color</param>
        /// <returns>Bool</returns>
        public static bool operator !=(ColorF clr1, ColorF clr2)
        {
            return !clr1.Equals(ref clr2);
        }

        /// <summary>
        /// Normalizes the Color
        /// </summary>
        public ColorF Normalize()
        {
            // Alpha is part of the length, so this normalizes all four channels as a 4D vector,
            // not just RGB.
            float length = (float)Math.Sqrt((r * r) + (g * g) + (b * b) + (a * a));

            if (length > 0f)
            {
                length = 1f / length;
                return new ColorF(r * length, g * length, b * length, a * length);
            }

            // A zero-length color returns all zeros, alpha included.
            return new ColorF();
        }

        /// <summary>
        /// Normalizes the color on itself
        /// </summary>
        public float SelfNormalize()
        {
            float length = (float)Math.Sqrt((r * r) + (g * g) + (b * b) + (a * a));

            if (length > 0f)
            {
                length = 1f / length;
                this.r *= length;
                this.g *= length;
                this.b *= length;
                this.a *= length;
            }

            // This returns the reciprocal of the length (1/length), not the length; for a zero
            // color it returns 0 and leaves the color unchanged.
            return length;
        }

        /// <summary>
        /// Converts a RGB color to HSV
        /// http://www.rapidtables.com/convert/color/rgb-to-hsv.htm
        /// </summary>
        /// <param name="clr">Color to convert</param>
        /// <returns>Vec3DF</returns>
        public static Vec3DF RGBtoHSV(ref ColorF clr)
        {
            // Output packs hue in x (degrees 0-360), saturation in y and value in z.
            Vec3DF hsv;

            float min = System.Math.Min(clr.r, System.Math.Min(clr.g, clr.b));
            float max = System.Math.Max(clr.r, System.Math.Max(clr.g, clr.b));

            hsv.z = max;
            float delta = max - min;
            if (max != 0)
                hsv.y = delta / max;
            else
            {
                // Black has no defined hue; x = -1 marks that, and callers must not treat it as a
                // real angle.
                hsv.y = 0;
                hsv.x = -1;
                return hsv;
            }

            // When r == g == b with max > 0, delta is 0; the color is gray and hue is set to 0.
            if (delta == 0)
            {
                hsv.x = 0;
                return hsv;
            }

            if (clr.r == max)
                hsv.x = (clr.g - clr.b) / delta;

            else if (clr.g == max)
                hsv.x = 2 + (clr.b - clr.r) / delta;

            else
                hsv.x = 4 + (clr.r - clr.g) / delta;

            hsv.x *= 60;

            // Red-dominant colors with b > g give a negative hue; e.g. -30 becomes 330.
            if (hsv.x < 0)
            {
                hsv.x += 360;
            }
            return hsv;
        }

        /// <summary>
        /// Converts a HSV color to RGBA
        /// </summary>
        /// <param name="hsv">Color to convert</param>
        /// <returns>ColorF</returns>
        public static ColorF HSVtoRGB(ref Vec3DF hsv)
        {
            float H = hsv.x;
            float S = hsv.y;
            float V = hsv.z;

            ColorF rgb;
            rgb.a = 1.0f;
            // With zero saturation the hue is ignored and the result is gray at value V.
            if (S == 0)
            {
                rgb.r = rgb.g = rgb.b = V;
                return rgb;
            }

            H /= 60.0f;
            // Hue in degrees is split into six 60-degree sectors; e.g. H = 150 gives sector 2,
            // fract 0.5.
            int sector = (int)System.Math.Floor(H);
            float fract = H - sector;
            float p = V * (1f - S);
            float q = V * (1f - (S * fract));
            float t = V * (1f - (S * (1f - fract)));

            switch (sector)
            {
                case 0: rgb.r = V; rgb.g = t; rgb.b = p; break;
                case 1: rgb.r = q; rgb.g = V; rgb.b = p; break;
                case 2: rgb.r = p; rgb.g = V; rgb.b = t; break;
                case 3: rgb.r = p; rgb.g = q; rgb.b = V; break;
                case 4: rgb.r = t; rgb.g = p; rgb.b = V; break;
                // Sector 5 and any hue at or past 360 or below 0 fall here, so out-of-range hues
                // are not wrapped.
                default: rgb.r = V; rgb.g = p; rgb.b = q; break;
            }

            return rgb;
        }

        /// <summary>
        /// Encodes a color into RGBE. This is usefull for HDR images
        /// RGBE is nothing more than RGB exponentiated by the E
        /// </summary>
        /// <param name="rgb">Color to encode</param>
        public static ColorF EncodeToRGBE(ref Vec3DF rgb)
        {
            float maxRGB = System.Math.Max(rgb.x, rgb.y);
            maxRGB = System.Math.Max(maxRGB, rgb.z);
            if (maxRGB == 0.0f)
            {
                return new ColorF();
            }
            // The largest channel is turned into a base-2 exponent; a negative max makes Log
            // return NaN.
            maxRGB = (float)(System.Math.Log(maxRGB) / System.Math.Log(2.0f));

            ColorF rgbe;
            Vec3DF signedPow = new Vec3DF();

            signedPow.x = maxRGB + 1.0f;
            signedPow.y = -maxRGB;
            signedPow.x = (float)System.Math.Floor(signedPow.x);
            signedPow.y = -(float)System.Math.Floor(signedPow.y);
            // For max 4, log2 gives 2 and the shared exponent becomes floor(3) = 3, so channels
            // are scaled by 1/8 into below 1.
            maxRGB = maxRGB < 0.0f ? signedPow.y : signedPow.x;
            // The exponent is stored biased by 128 in alpha on a 0-1 scale; exponent 3 gives (3 +
            // 128) / 255.
            rgbe.a = (maxRGB * (1f / 255f)) + (128.0f / 255f);
            maxRGB = (float)System.Math.Pow(2.0f, maxRGB);
            maxRGB = 1.0f / maxRGB;
            rgbe.r = rgb.x * maxRGB;
            rgbe.g = rgb.y * maxRGB;
            rgbe.b = rgb.z * maxRGB;
            return rgbe;
        }

        /// <summary>
        /// Decodes a color from RGBE. This is usefull for HDR images
        /// RGBE is nothing more than RGB exponentiated by the E
        /// </summary>
        /// <param name="rgbe">Color to decode</param>
        public static Vec3DF DecodeFromRGBE(ref ColorF rgbe)
        {
            // This reverses the 128 bias from EncodeToRGBE and multiplies by 2^exponent; alpha
            // (128+3)/255 gives a scale of 8.
            float exponent = (rgbe.a * 255.0f) - 128.0f;
            exponent = (float)System.Math.Pow(2.0f, exponent);
            Vec3DF rgb;
            rgb.x = rgbe.r * exponent;
            rgb.y = rgbe.g * exponent;
            rgb.z = rgbe.b * exponent;

            return rgb;
        }

        /// <summary>
        /// Clamps all values to 0-1
        /// </summary>
        public void Clamp()
        {
            // Each channel is clamped on its own, so hue is not preserved when a channel is cut.
            this.r = MathHelper.Clamp(this.r);
            this.g = MathHelper.Clamp(this.g);
            this.b = MathHelper.Clamp(this.b);
            this.a = MathHelper.Clamp(this.a);
        }

        /// <summary>
        /// The red component of the color
        /// </summary>
        public float r;

        /// <summary>
        /// The green component of the color
        /// </summary>
        public float g;

        /// <summary>
        /// The blue component of the color
        /// </summary>
        public float b;

        /// <summary>
        /// The alpha component of the color
        /// </summary>
        public float a;
    }
}
