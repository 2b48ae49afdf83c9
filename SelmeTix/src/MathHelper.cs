using System;

namespace SelmeTix
{
    /// <summary>
    /// Common math helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Clamps a value to the range 0-1.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <returns>The value, limited to 0-1.</returns>
        public static float Clamp(float value)
        {
            return Math.Max(0.0f, Math.Min(1.0f, value));
        }
    }
}
