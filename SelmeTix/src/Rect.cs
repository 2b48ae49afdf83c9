namespace SelmeTix
{
    /// <summary>
    /// <para>Represents the rectangle in integer.</para>
    /// <para>代表整数矩形。</para>
    /// </summary>
    public struct Rect
    {
        /// <summary>
        /// <para>X coordinate of left.</para>
        /// <para>x坐标的左。</para>
        /// </summary>
        public int m_left;
        /// <summary>
        /// <para>Y coordinate of upper.</para>
        /// <para>Y坐标的上。</para>
        /// </summary>
        public int m_top;//出现在Y轴正方向的坐标点
        /// <summary>
        /// <para>X coordinate of right.</para>
        /// <para>x坐标的右。</para>
        /// </summary>
        public int m_right;
        /// <summary>
        /// <para>Y coordinate of lower.</para>
        /// <para>较低的Y坐标。</para>
        /// </summary>
        public int m_bottom;//出现在Y轴负方向的坐标点
        /// <summary>
        /// <para>Gets the width of this rectangle.</para>
        /// <para>获取此矩形的宽度。</para>
        /// </summary>
        public int Width { get { return m_right - m_left; } }
        /// <summary>
        /// <para>Gets the height of this rectangle.</para>
        /// <para>获取这个矩形的高度。</para>
        /// </summary>
        public int Height { get { return m_top - m_bottom; } }
        /// <summary>
        /// <para>Initializes a new instance of the<see cref="Rect"/> structure.</para>
        /// <para>初始化<see cref="Rect"/>结构的新实例。</para>
        /// </summary>
        /// <param name="left">
        /// <para>X coordinate of left.</para>
        /// <para>x坐标的左。</para>
        /// </param>
        /// <param name="top">
        /// <para>Y coordinate of upper.</para>
        /// <para>Y坐标的上。</para>
        /// </param>
        /// <param name="right">
        /// <para>X coordinate of right.</para>
        /// <para>x坐标的右。</para>
        /// </param>
        /// <param name="bottom">
        /// <para>Y coordinate of lower.</para>
        /// <para>较低的Y坐标。</para>
        /// </param>
        public Rect(int left, int top, int right, int bottom)
        {
            // The values are stored as given and never reordered. Top is the larger Y, so Height
            // is m_top - m_bottom. Example: Rect(0, 10, 20, 0) has Width 20 and Height 10, and
            // swapping top and bottom gives Height -10. Width and Height use plain int
            // subtraction, so in the default unchecked context left int.MinValue with right
            // int.MaxValue wraps to -1.
            m_left = left;
            m_top = top;
            m_right = right;
            m_bottom = bottom;
        }
    }
}
