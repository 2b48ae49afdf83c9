using System;

namespace SelmeTix
{
    /// <summary>
    /// Common math helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// One generator for the Random methods of the vector types. Generators created in the
        /// same tick repeat one sequence; System.Random is not thread-safe, so users lock on it.
        /// </summary>
        internal static readonly System.Random Random = new System.Random();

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
