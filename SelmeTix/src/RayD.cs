using System;
using System.Runtime.InteropServices;

namespace SelmeTix
{
    /// <summary>
    /// <para>Ray defined by a position, and direction.</para>
    /// <para>射线的位置和方向来定义。</para>
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct RayD
    {
        /// <summary>
        /// <para>Position of ray in 3D space.</para>
        /// <para>在三维空间中的射线的位置。</para>
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public Vec3DD m_position;

        /// <summary>
        /// <para>Direction the ray is pointing.</para>
        /// <para>射线的方向指向。</para>
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public Vec3DD m_direction;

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
        public RayD(Vec3DD pos, Vec3DD dir)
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
        public RayD(ref Vec3DD pos, ref Vec3DD dir)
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
        public RayD(RayF ray)
        {
            // Each vector goes through the Vec3DD constructor that takes a Vec3DF. ray is a
            // by-value copy here, so the ref points at that copy.
            m_position = new Vec3DD(ref ray.m_position);
            m_direction = new Vec3DD(ref ray.m_direction);
        }

        /// <summary>
        /// <para>Initialize a new instance of the Ray structure.</para>
        /// <para>初始化射线结构的新实例。</para>
        /// </summary>
        /// <param name="ray">
        /// <para>Another ray with a different data type.</para>
        /// </param>
        public RayD(ref RayF ray)
        {
            // This is the same conversion as above, without copying the whole ray first.
            m_position = new Vec3DD(ref ray.m_position);
            m_direction = new Vec3DD(ref ray.m_direction);
        }
    }//RayD
}//namespace SelmeTix
