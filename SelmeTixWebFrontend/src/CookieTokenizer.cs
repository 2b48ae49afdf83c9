using System;
using System.Collections.Generic;

namespace SelmeTix.WebFrontend
{
	/// <summary>
	/// Splits a cookie header into name/value pairs and attributes. ';' separates the parts of one
	/// cookie and ',' ends a cookie, except inside double quotes and after the day name of an
	/// Expires date. Response cookies (Set-Cookie) name their attributes plainly (Path); request
	/// cookies prefix them with '$' ($Path).
	/// </summary>
	public class CookieTokenizer
	{
		private static readonly Dictionary<string, CookieToken> s_attributes = new Dictionary<string, CookieToken>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Comment", CookieToken.Comment },
			{ "CommentURL", CookieToken.CommentUrl },
			{ "Domain", CookieToken.Domain },
			{ "Expires", CookieToken.Expires },
			{ "Max-Age", CookieToken.MaxAge },
			{ "Path", CookieToken.Path },
			{ "Port", CookieToken.Port },
			{ "Version", CookieToken.Version },
			{ "Discard", CookieToken.Discard },
			{ "Secure", CookieToken.Secure },
			{ "HttpOnly", CookieToken.HttpOnly },
		};

		private string m_text;
		private int m_index;
		private int m_cookieStart;
		private int m_cookieEnd;

		public CookieTokenizer(string cookieString)
		{
			m_text = cookieString ?? string.Empty;
			SkipWhiteSpace();
		}

		public bool Eof { get { return m_index >= m_text.Length; } }

		/// <summary>
		/// True when the last part read was ended by ','.
		/// </summary>
		public bool EndOfCookie { get; private set; }

		public string Name { get; private set; }

		public string Value { get; private set; }

		/// <summary>
		/// The attribute that Name stands for; Unknown for the cookie's own name and any other name.
		/// </summary>
		public CookieToken Token { get; private set; }

		/// <summary>
		/// Reads the next part: NameValuePair or Attribute, and Unknown at the end of the input.
		/// first marks the start of a cookie, whose name is never taken as an attribute. Value
		/// keeps any quotes it has.
		/// </summary>
		public CookieToken Next(bool first, bool parseResponseCookies)
		{
			if (first)
			{
				m_cookieStart = m_index;
			}

			int start = m_index;
			bool eof = Eof;
			while (m_index < m_text.Length && m_text[m_index] != '=' && m_text[m_index] != ';' && m_text[m_index] != ',')
			{
				m_index++;
			}

			Name = m_text.SubstringTrim(start, m_index - start);
			Value = string.Empty;
			Token = CookieToken.Unknown;
			CookieToken attribute;
			string attributeName = parseResponseCookies ? Name : (Name.StartsWith("$") ? Name.Substring(1) : null);
			if (!first && attributeName != null && s_attributes.TryGetValue(attributeName, out attribute))
			{
				Token = attribute;
			}

			bool isPair = m_index < m_text.Length && m_text[m_index] == '=';
			if (isPair)
			{
				m_index++;
				start = m_index;
				bool quoted = false;
				for (; m_index < m_text.Length; m_index++)
				{
					char c = m_text[m_index];
					if (c == '"')
					{
						quoted = !quoted;
					}
					else if (!quoted && (c == ';' || (c == ',' && !IsExpiresDayName(start))))
					{
						break;
					}
				}

				Value = m_text.SubstringTrim(start, m_index - start);
			}

			m_cookieEnd = m_index;
			EndOfCookie = m_index < m_text.Length && m_text[m_index] == ',';
			if (m_index < m_text.Length)
			{
				m_index++;
			}

			SkipWhiteSpace();
			return eof ? CookieToken.Unknown : (isPair ? CookieToken.NameValuePair : CookieToken.Attribute);
		}

		/// <summary>
		/// The text of the cookie read since the last Next(true, ...), without its terminator.
		/// </summary>
		public string GetCookieString()
		{
			return m_text.SubstringTrim(m_cookieStart, m_cookieEnd - m_cookieStart);
		}

		private bool IsExpiresDayName(int valueStart)
		{
			if (Token != CookieToken.Expires)
			{
				return false;
			}

			for (int i = valueStart; i < m_index; i++)
			{
				if (Char.IsDigit(m_text[i]))
				{
					return false;
				}
			}

			return true;
		}

		private void SkipWhiteSpace()
		{
			while (m_index < m_text.Length && Char.IsWhiteSpace(m_text[m_index]))
			{
				m_index++;
			}
		}
	}
}
