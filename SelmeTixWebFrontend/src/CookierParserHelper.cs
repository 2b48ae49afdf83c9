using System.Net;
using System.Reflection;

namespace SelmeTix.WebFrontend
{
	public static class CookierParserHelper
	{
		private static readonly FieldInfo s_nameField = typeof(Cookie).GetField("m_name", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Sets the name when Cookie.Name accepts it and returns true; otherwise (blank, leading
		/// '$' or a reserved character) the name becomes empty and false is returned.
		/// </summary>
		public static bool InternalSetName(Cookie cookie, string name)
		{
			try
			{
				cookie.Name = name;
				return true;
			}
			catch (CookieException)
			{
				s_nameField.SetValue(cookie, string.Empty);
				return false;
			}
		}
	}
}
