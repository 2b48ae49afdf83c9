/*
 * Helpers for filtering XML nodes, normalising and packing versions, and reading a Uri.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SelmeTix.Installation
{
	public static class Extensions
	{
		public static IEnumerable<XNode> ExcludeComments(this IEnumerable<XNode> nodes)
		{
			return nodes.Where((XNode curNode) => (!(curNode is XComment)));
		}

		public static Version SetUnusedToZero(this Version version)
		{
			if (version.Build == -1)
			{
				return new Version(version.Major, version.Minor, 0, 0);
			}
			else if (version.Revision == -1)
			{
				return new Version(version.Major, version.Minor, version.Build, 0);
			}

			return version;
		}

		public static UInt32 ToDWORD(this Version version)
		{
			return (UInt32) ((((version.Major & 0xFF) << 24 | ((version.Minor & 0xFF) << 16))) |
				((version.Build & 0xFF) << 8) | (version.Revision & 0xFF));
		}

		/// <summary>
		/// An empty string yields null rather than a Uri.
		/// </summary>
		public static Uri ReadUriFromString(this BinaryReader rdr)
		{
			String str = rdr.ReadString();
			if (String.IsNullOrEmpty(str))
			{
				return null;
			}
			return new Uri(str, UriKind.RelativeOrAbsolute);
		}
	}
}
