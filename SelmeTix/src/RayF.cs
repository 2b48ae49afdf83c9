using System;
using System.Runtime.InteropServices;

namespace SelmeTix
{
    /// <summary>
    /// <para>Ray defined by a position, and direction.</para>
    /// <para>射线的位置和方向来定义。</para>
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct RayF
    {
        /// <summary>
        /// <para>Position of ray in 3D space.</para>
        /// <para>在三维空间中的射线的位置。</para>
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public Vec3DF m_position;

        /// <summary>
        /// <para>Direction the ray is pointing.</para>
        /// <para>射线的方向指向。</para>
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public Vec3DF m_direction;

        /// <summary>
        /// <para>Initialize a new instance of the Ray structure.</para>
        /// <para>初始化射线结构的新实例。</para>
        /// </summary>
        /// <param name="pos">
        /// <para>Position of ray in 3D space.</para>
        /// <para>在三维空间中的射线的位置。</para>
        /// </param>
        /// <param name="dir">
        /// <para>Direction the ray is pointing.</para>
        /// <para>射线的方向指向。</para>
        /// </param>
        public RayF(Vec3DF pos, Vec3DF dir)
        {
            // Both vectors are stored as given, and the direction is not normalized, so its length
            // is whatever the caller passed.
            m_position = pos;
            m_direction = dir;
        }

        /// <summary>
        /// <para>Initialize a new instance of the Ray structure.</para>
        /// <para>初始化射线结构的新实例。</para>
        /// </summary>
        /// <param name="pos">
        /// <para>Position of ray in 3D space.</para>
        /// <para>在三维空间中的射线的位置。</para>
        /// </param>
        /// <param name="dir">
        /// <para>Direction the ray is pointing.</para>
        /// <para>射线的方向指向。</para>
        /// </param>
        public RayF(ref Vec3DF pos, ref Vec3DF dir)
        {
            // The vectors are taken by reference only for passing in; neither is changed.
            m_position = pos;
            m_direction = dir;
        }

        /// <summary>
        /// <para>Initialize a new instance of the Ray structure.</para>
        /// <para>初始化射线结构的新实例。</para>
        /// </summary>
        /// <param name="ray">
        /// <para>Another ray with a different data type.</para>
        /// </param>
        public RayF(RayD ray)
        {
            // Each vector goes through the Vec3DF constructor that takes a Vec3DD, so double
            // values narrowed to single precision can lose digits. ray is a by-value copy here.
            m_position = new Vec3DF(ref ray.m_position);
            m_direction = new Vec3DF(ref ray.m_direction);
        }

        /// <summary>
        /// <para>Initialize a new instance of the Ray structure.</para>
        /// <para>初始化射线结构的新实例。</para>
        /// </summary>
        /// <param name="ray">
        /// <para>Another ray with a different data type.</para>
        /// </param>
        public RayF(ref RayD ray)
        {
            // This is the same conversion as above, without copying the whole ray first.
            m_position = new Vec3DF(ref ray.m_position);
            m_direction = new Vec3DF(ref ray.m_direction);
        }
    }//RayF
}//namespace SelmeTix
