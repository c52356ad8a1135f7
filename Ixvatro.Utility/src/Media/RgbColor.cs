/*
 * Colour given by its red, green and blue parts, with straight-line blending between two colours
 * for colour scales.
 */
using System;

namespace Ixvatro.Utility.Media
{
    /// <summary>
    /// An opaque colour of red, green and blue parts.
    /// </summary>
    public class RgbColor
    {
        /// <summary>
        /// Creates the colour from its parts.
        /// </summary>
        public RgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Red part.
        /// </summary>
        public byte R { get; private set; }

        /// <summary>
        /// Green part.
        /// </summary>
        public byte G { get; private set; }

        /// <summary>
        /// Blue part.
        /// </summary>
        public byte B { get; private set; }

        /// <summary>
        /// The colour a fraction scaler of the way from min to max, each part rounded; scaler is
        /// held between 0 (min) and 1 (max).
        /// </summary>
        public static RgbColor Interpolate(RgbColor min, RgbColor max, decimal scaler)
        {
            decimal fraction = Math.Min(1m, Math.Max(0m, scaler));
            return new RgbColor(Blend(min.R, max.R, fraction), Blend(min.G, max.G, fraction), Blend(min.B, max.B, fraction));
        }

        private static byte Blend(byte from, byte to, decimal fraction)
        {
            return (byte)Math.Round(from + ((to - from) * fraction), MidpointRounding.AwayFromZero);
        }
    }
}
