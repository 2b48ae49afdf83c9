using System;

namespace SelmeTix
{
	/// <summary>
	/// Integer counterpart of Vec4DF.
	/// </summary>
	public struct Vec4DI
	{
		public int x, y, z, w;

		public Vec4DI (int x, int y, int z, int w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}
}
