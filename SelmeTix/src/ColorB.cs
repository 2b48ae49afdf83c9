/*
 * Packs an 8-bit RGBA color into one int by overlaying four byte fields on it, so the channels and
 * the packed value are two views of the same four bytes. Constructors fill either view, equality
 * compares the packed int, and normalization round-trips through ColorF. Two static helpers
 * convert between a float RGB vector and a shared-exponent form in which r, g and b hold a
 * mantissa and a holds the exponent offset by 128.
 */
using System;
using System.Runtime.InteropServices;

namespace SelmeTix {
   /// <summary>
   /// Packed RGBA color.
   /// </summary>
   [StructLayout( LayoutKind.Explicit )]
   public struct ColorB {
      /// <summary>
      /// Which channel lands in which byte of rgba follows the machine's byte order; on
      /// little-endian hardware r is the lowest byte.
      /// </summary>
      [FieldOffset( 0 )]
      public int rgba;

      [FieldOffset( 0 )]
      public byte r;
      [FieldOffset( 1 )]
      public byte g;
      [FieldOffset( 2 )]
      public byte b;
      [FieldOffset( 3 )]
      public byte a;

      public float ScRed {
         get { return r / 255.0f; }
      }

      public float ScGreen {
         get { return g / 255.0f; }
      }

      public float ScBlue {
         get { return b / 255.0f; }
      }

      public float ScAlpha {
         get { return a / 255.0f; }
      }

      public ColorB(int r, int g, int b) {
         // rgba is zeroed first because it overlaps the channels, and assigning it after them
         // would wipe them. The byte casts keep only the low 8 bits, so 256 becomes 0.
         rgba = 0;
         this.r = (byte)r;
         this.g = (byte)g;
         this.b = (byte)b;
         this.a = 255;
      }

      public ColorB(int r, int g, int b, int a) {
         rgba = 0;
         this.r = (byte)r;
         this.g = (byte)g;
         this.b = (byte)b;
         this.a = (byte)a;
      }

      public ColorB(int gray, int a) {
         rgba = 0;
         this.r = (byte)gray;
         this.g = (byte)gray;
         this.b = (byte)gray;
         this.a = (byte)a;
      }

      /// <summary>
      /// Unlike the (gray, a) overload, alpha also takes the gray value.
      /// </summary>
      public ColorB(byte gray) {
         rgba = 0;
         this.r = gray;
         this.g = gray;
         this.b = gray;
         this.a = gray;
      }

      /// <summary>
      /// Here the order is reversed: the channels are zeroed first and rgba is written last so its
      /// four bytes survive. An int literal such as 0 binds to this overload, not the byte one.
      /// </summary>
      public ColorB(int rgba) {
         r = 0;
         g = 0;
         b = 0;
         a = 0;

         this.rgba = rgba;
      }

      public ColorB(ref ColorF clr) {
         rgba = 0;
         r = clr.r.ToNormalizedByte();
         g = clr.g.ToNormalizedByte();
         b = clr.b.ToNormalizedByte();
         a = clr.a.ToNormalizedByte();
      }

      public ColorB(ColorF clr) {
         rgba = 0;
         r = clr.r.ToNormalizedByte();
         g = clr.g.ToNormalizedByte();
         b = clr.b.ToNormalizedByte();
         a = clr.a.ToNormalizedByte();
      }

      public override bool Equals(object obj) {
         if (obj is ColorB) {
            ColorB clr = (ColorB)obj;
            return Equals( ref clr );
         }
         else {
            return base.Equals( obj );
         }
      }

      public bool Equals(ref ColorB clr) {
         return rgba == clr.rgba;
      }

      public override int GetHashCode() {
         return base.GetHashCode();
      }

      public static ColorB operator +(ColorB clr1, ColorB clr2) {
         return new ColorB( clr1.r + clr2.r, clr1.g + clr2.g, clr1.b + clr2.b, clr1.a + clr2.a );
      }
      public static ColorB operator -(ColorB clr1, ColorB clr2) {
         return new ColorB( clr1.r - clr2.r, clr1.g - clr2.g, clr1.b - clr2.b, clr1.a - clr2.a );
      }
      public static ColorB operator *(ColorB clr1, ColorB clr2) {
         return new ColorB( clr1.r * clr2.r, clr1.g * clr2.g, clr1.b * clr2.b, clr1.a * clr2.a );
      }

      public static bool operator ==(ColorB clr1, ColorB clr2) {
         return clr1.Equals( ref clr2 );
      }

      public static bool operator !=(ColorB clr1, ColorB clr2) {
         return !(clr1.Equals( ref clr2 ));
      }

      public ColorB Normalize() {
         ColorF clr = new ColorF( this );
         clr.SelfNormalize();
         return new ColorB( ref clr );
      }

      public void SelfNormalize() {
         ColorF clr = new ColorF( this );
         clr.SelfNormalize();
         this = new ColorB( ref clr );
      }

      public static ColorB EncodeToRGBE(ref Vec3DF rgb) {
         float maxComp = Math.Max( rgb.x, rgb.y );
         maxComp = Math.Max( maxComp, rgb.z );
         // A zero largest component returns all-zero bytes, which also keeps the logarithm below
         // away from zero.
         if (maxComp == 0.0f) {
            return new ColorB( 0 );
         }

         //math::log2(maxComp)	
         float logComp = (float)(Math.Log( maxComp ) / Math.Log( 2.0 ));

         // exp becomes floor(log2 max) + 1 when max is at least 1, and ceil(log2 max) via expM1
         // when it is below 1, so the largest scaled channel lands between 0.5 and 1. For example,
         // max 3 gives exp 2 and a scale of 1/4, turning 3 into 0.75 and then byte 191; max 0.5
         // gives exp -1 and a scale of 2, turning it into byte 255.
         float exp = logComp + 1.0f;

         float expM1 = -logComp;

         exp = (float)Math.Floor( exp );
         expM1 = -(float)Math.Floor( expM1 );


         if (logComp < 0.0) {
            exp = expM1;
         }

         ColorF c;
         // For exp 2 this comes to about 0.5098, which the cast below turns into byte 130, and
         // DecodeFromRGBE subtracts 128 to recover 2.
         c.a = exp * 0.003921569f + 0.50196075f;
         float k = (float)Math.Pow( 2, exp );
         k = 1.0f / k;
         c.r = rgb.x * k;
         c.g = rgb.y * k;
         c.b = rgb.z * k;


         ColorB p;
         p.rgba = 0;
         // 255.9999 rather than 256 keeps a channel of exactly 1.0 at 255 instead of overflowing
         // the byte.
         p.r = (byte)(c.r * 255.9999f);
         p.g = (byte)(c.g * 255.9999f);
         p.b = (byte)(c.b * 255.9999f);
         p.a = (byte)(c.a * 255.9999f);
         return p;
      }

      public static Vec3DF DecodeFromRGBE(ColorB rgbe) {
         // Dividing by 255 and multiplying back yields a, so the exponent is a minus 128; r = 191
         // with a = 130 decodes to 191/255 × 4, about 2.996.
         float expM2 = ((rgbe.a / 255.0f) * 255.0f) - 128.0f;


         float k = (float)Math.Pow( 2, expM2 );

         Vec3DF rgb;
         rgb.x = (rgbe.r / 255.0f) * k;
         rgb.y = (rgbe.g / 255.0f) * k;
         rgb.z = (rgbe.b / 255.0f) * k;
         return rgb;
      }
   }
}
