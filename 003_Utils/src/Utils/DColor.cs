/*
 * Color helpers: a material color setter that uses a cached shader property ID, and a CIE Lab
 * color value type. LABColor.FromColor converts an sRGB Color through linear RGB and XYZ with a
 * D65 white into Lab. Distance compares two Lab values with the CIEDE2000 formula, so colors can
 * be ranked by perceived difference. Equality and hashing compare the three stored components
 * exactly.
 */
using UnityEngine;

//! \defgroup Utils Utility classes
//! \brief A collection of utility classes for Unity game development
//! @{
//! 
//! \file
//! Contains common utility functions for color handling and manipulation
//! \defgroup DColor DColor: Utility functions for color
//! @{
namespace Utils
{
    
    //! \brief A collection of common and useful color related utility functions.
    public static class DColor
    {
        /// <summary>
        /// Looked up once per domain, so SetMaterialColor skips the string-to-ID lookup on every
        /// call.
        /// </summary>
        private static readonly int COLOR = Shader.PropertyToID("_Color");
        /// <summary>
        /// Performance efficient way to set a Material's color via script
        /// </summary>
        /// <param name="material">Material.</param>
        /// <param name="color">Color.</param>
        public static void SetMaterialColor(this Material material, Color color)
        {
            material.SetColor(COLOR, color);
        }
        
        //LAB color space "supposed" to be uniform
        public struct LABColor
        {

            private readonly float l;
            private readonly float a;
            private readonly float b;

            public LABColor(float l, float a, float b)
            {
                this.l = l;
                this.a = a;
                this.b = b;
            }

            /// <summary>
            /// Worked example: white (1,1,1) stays 1,1,1 in linear light and gives XYZ 0.9505, 1.0,
            /// 1.089, which equals the white reference. Each f is then 1, so the result is L 100, a
            /// 0, b 0. Black gives f = 16/116 for all three, so L 0, a 0, b 0. Alpha is ignored.
            /// </summary>
            public static LABColor FromColor(Color rgb)
            {
                float xr, yr, zr;
                float fx, fy, fz;
                float rdif, gdif, bdif;
                float x, y, z;

                //White Reference for D65 illuminant and 2 degree observer

                float Xr = 0.9505f;
                float Yr = 1.0f;
                float Zr = 1.089f;

                //Convert from RGB to Lab Color Space

                rdif = rgb.r;
                gdif = rgb.g;
                bdif = rgb.b;

                //Convert from RGB to XYZ color space using Observer = 2, Illuminant = D65

                if (rdif > 0.04045f)
                    rdif = Mathf.Pow(((rdif + 0.055f) / 1.055f), 2.4f);
                else
                    rdif = rdif / 12.92f;

                // Each channel gets the sRGB-to-linear expansion: a straight 1/12.92 segment at or
                // below 0.04045, and a 2.4 power curve above it.
                if (gdif > 0.04045f)
                    gdif = Mathf.Pow(((gdif + 0.055f) / 1.055f), 2.4f);
                else
                    gdif = gdif / 12.92f;

                if (bdif > 0.04045f)
                    bdif = Mathf.Pow(((bdif + 0.055f) / 1.055f), 2.4f);
                else
                    bdif = bdif / 12.92f;

                // Linear RGB to CIE XYZ using the sRGB primaries; each row sums to its white
                // reference value, so full white maps exactly to 0.9505, 1.0, 1.089.
                x = rdif * 0.4124f + gdif * 0.3576f + bdif * 0.1805f;
                y = rdif * 0.2126f + gdif * 0.7152f + bdif * 0.0722f;
                z = rdif * 0.0193f + gdif * 0.1192f + bdif * 0.9505f;

                // Clamps XYZ into 0..white, so channels outside 0..1 cannot push the ratios below
                // 0 or above 1.
                x = x > 0.9505f ? 0.9505f : x < 0 ? 0f : x;
                y = y > 1.0f ? 1.0f : y < 0f ? 0f : y;
                z = z > 1.089f ? 1.089f : z < 0 ? 0f : z;

                xr = x / Xr;
                yr = y / Yr;
                zr = z / Zr;

                // Lab f function: cube root above 0.008856, otherwise the linear 7.787 t + 16/116
                // segment that replaces the steep cube root near zero.
                if (xr > 0.008856f)
                    fx = Mathf.Pow(xr, 1.0f / 3.0f);
                else
                    fx = (7.787f * xr) + (16.0f / 116.0f);

                if (yr > 0.008856f)
                    fy = Mathf.Pow(yr, 1.0f / 3.0f);
                else
                    fy = (7.787f * yr) + (16.0f / 116.0f);

                if (zr > 0.008856f)
                    fz = Mathf.Pow(zr, 1.0f / 3.0f);
                else
                    fz = (7.787f * zr) + (16.0f / 116.0f);

                return new LABColor((116f * fy) - 16f, 500.0f * (fx - fy), 200.0f * (fy - fz));
            }

            /// <summary>
            /// CIEDE2000 difference with the kL, kC and kH weights all at 1. Identical inputs give
            /// 0, and swapping the arguments flips the sign of every delta but leaves the squared
            /// and cross terms unchanged.
            /// </summary>
            public static float Distance(LABColor lab1, LABColor lab2)
            {
                //Determine Cielab lightness
                var lBarPrime = 0.5f * (lab1.l + lab2.l);

                //Calculation of a prime (a')
                var c1 = Mathf.Sqrt(lab1.a * lab1.a + lab1.b * lab1.b);
                var c2 = Mathf.Sqrt(lab2.a * lab2.a + lab2.b * lab2.b);

                var cBar = 0.5f * (c1 + c2);
                var cBar7 = cBar * cBar * cBar * cBar * cBar * cBar * cBar;

                // G scales a' up for low-chroma colors: with cBar 0 it is 0.5, so a' = 1.5 a, and
                // it falls toward 0 once cBar is well above 25.
                var g = 0.5f * (1f - Mathf.Sqrt(cBar7 / (cBar7 + 6103515625f))); //Was Math.Pow(25..., 7)

                var aPrime1 = lab1.a * (1f + g);
                var aPrime2 = lab2.a * (1f + g);

                var cPrime1 = Mathf.Sqrt(aPrime1 * aPrime1 + lab1.b * lab1.b);
                var cPrime2 = Mathf.Sqrt(aPrime2 * aPrime2 + lab2.b * lab2.b);

                var cBarPrime = 0.5f * (cPrime1 + cPrime2);

                //Compute the hue angle h
                var h1 = Mathf.Atan2(lab1.b, aPrime1) * 180f / Mathf.PI; //As opposed to atan(b/a')
                // Hue angles are kept in the 0..360 degree range.
                if (h1 < 0f)
                {
                    h1 += 360f;
                }

                var h2 = Mathf.Atan2(lab2.b, aPrime2) * 180f / Mathf.PI; //As opposed to atan(b/a')
                if (h2 < 0)
                {
                    h2 += 360f;
                }

                // Mean hue across the 0/360 wrap: for hues 350 and 10 the gap is 340, so hBar =
                // (350 + 10 + 360) / 2 = 360, the same direction as 0.
                var hBar = (Mathf.Abs(h1 - h2) > 180f) ? 0.5f * (h1 + h2 + 360f) : 0.5f * (h1 + h2);

                //Compute t
                var t = 1f
                        - 0.17f * Mathf.Cos(Mathf.PI * (hBar - 30f) / 180f)
                        + 0.24f * Mathf.Cos(Mathf.PI * (2f * hBar) / 180f)
                        + 0.32f * Mathf.Cos(Mathf.PI * (3f * hBar + 6f) / 180f)
                        - 0.2f * Mathf.Cos(Mathf.PI * (4f * hBar - 63f) / 180f);

                //Compute delta h
                var deltah = 0f;
                // Signed hue difference wrapped into -180..180: with h1 350 and h2 10, the gap
                // exceeds 180 and h2 <= h1, so deltah = 10 - 350 + 360 = 20.
                if (Mathf.Abs(h2 - h1) <= 180f)
                {
                    deltah = h2 - h1;
                }
                else if (h2 <= h1)
                {
                    deltah = h2 - h1 + 360f;
                }
                else
                {
                    deltah = h2 - h1 - 360f;
                }

                //Compute delta l(lightness difference)
                var deltaLPrime = lab2.l - lab1.l;

                //Compute delta c(chroma difference)
                var deltaCPrime = cPrime2 - cPrime1;

                //Compute delta h(hue difference)
                var deltaHPrime = 2f * Mathf.Sqrt(cPrime1 * cPrime2) * Mathf.Sin(Mathf.PI * (0.5f * deltah) / 180f);

                //Weighting functions
                var sL = 1f + 0.015f * (lBarPrime - 50f) * (lBarPrime - 50f) / Mathf.Sqrt(20f + (lBarPrime - 50f) * (lBarPrime - 50f));
                // Chroma and hue weights grow with mean chroma, so the same raw difference counts
                // for less between saturated colors.
                var sC = 1f + 0.045f * cBarPrime;
                var sH = 1f + 0.015f * cBarPrime * t;

                //Rotation factor
                var deltaro = 30f * Mathf.Exp(-((hBar - 275f) / 25f) * ((hBar - 275f) / 25f));
                // The rotation term couples chroma and hue differences; deltaro peaks at hBar 275
                // and fades within a few tens of degrees, and rc reuses the 25^7 constant from G.
                var cBarPrime7 = cBarPrime * cBarPrime * cBarPrime * cBarPrime * cBarPrime * cBarPrime * cBarPrime;
                var rc = Mathf.Sqrt(cBarPrime7 / (cBarPrime7 + 6103515625f));

                var rt = -2f * rc * Mathf.Sin(Mathf.PI * (2f * deltaro) / 180f);

                //The CIE 00 color difference
                return Mathf.Sqrt((deltaLPrime / (1f * sL)) * (deltaLPrime / (1f * sL))
                                  + (deltaCPrime / (1f * sC)) * (deltaCPrime / (1f * sC))
                                  + (deltaHPrime / (1f * sH)) * (deltaHPrime / (1f * sH))
                                  + (deltaCPrime / (1f * sC)) * (deltaHPrime / (1f * sH)) * rt);
            }

            public override string ToString()
            {
                return "L:" + l + " A:" + a + " B:" + b;
            }

            /// <summary>
            /// Rejects null and boxed values of any other type before unboxing, so the cast cannot
            /// throw.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return this == (LABColor) obj;
            }

            /// <summary>
            /// XOR of the component hashes, so values equal under == hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return l.GetHashCode() ^ a.GetHashCode() ^ b.GetHashCode();
            }

            /// <summary>
            /// Exact float comparison with no tolerance; a NaN component makes a value unequal even
            /// to itself, and Equals inherits this.
            /// </summary>
            public static bool operator ==(LABColor item1, LABColor item2)
            {
                return item1.l == item2.l && item1.a == item2.a && item1.b == item2.b;
            }

            public static bool operator !=(LABColor item1, LABColor item2)
            {
                return !(item1 == item2);
            }
        }
    }
}
//! @}
//! @}
