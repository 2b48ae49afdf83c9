/*
 * Parses cookie header text into System.Net.Cookie objects using one CookieTokenizer built in the
 * constructor and shared by every method, so each call resumes where the previous one stopped.
 * GetString returns the raw text of the next cookie. Get fills a cookie from the full attribute
 * set. GetServer reads only Domain, Path, Port and the name-value pair, and hands a cookie it
 * began but could not finish to its next call through _savedCookie. In Get and GetServer the
 * opening pair or attribute becomes the cookie's name and value, and for most attributes only the
 * first occurrence is kept.
 */
using System;
using System.Globalization;
using System.Net;

namespace SelmeTix.WebFrontend
{
	public class CookieParser
	{
		/// <summary>
		/// Position only moves forward with each Next call and is never reset, so mixing methods on
		/// one parser makes them consume each other's tokens.
		/// </summary>
		CookieTokenizer _tokenizer;
		/// <summary>
		/// Holds a cookie that GetServer started when a Version or unknown pair appeared; the next
		/// GetServer call continues it and clears this field.
		/// </summary>
		Cookie _savedCookie;

		public CookieParser(string cookieString)
		{
			_tokenizer = new CookieTokenizer(cookieString);
		}

		/// <summary>
		/// Steps the tokenizer through one cookie, asking for first-token handling only on the
		/// first step, then returns the text the tokenizer gathered; returns null when the input is
		/// already used up.
		/// </summary>
		public string GetString()
		{
			bool first = true;

			if (_tokenizer.Eof)
			{
				return null;
			}

			do
			{
				CookieToken tok = _tokenizer.Next(first, true);
				first = false;
			} while (!_tokenizer.Eof && !_tokenizer.EndOfCookie);

			return _tokenizer.GetCookieString ();
		}

		/// <summary>
		/// Reads tokens until the tokenizer reports the end of this cookie or of the input; returns
		/// null if no name-value pair or attribute was ever found.
		/// </summary>
		public Cookie Get()
		{
			Cookie cookie = null;
			// we only interesting in first time setting of these attributes
			bool comment = false;
			bool commentUri = false; 
			bool domain = false;
			bool expires = false;
			bool path = false;
			bool port = false;
			bool version = false;
			bool secure = false;
			bool discard = false;

			do
			{
				// The first argument stays true only until the cookie exists, so only the opening
				// token is taken as the cookie's own name.
				CookieToken token = _tokenizer.Next(cookie == null, true);

				if (cookie == null)
				{
					// this will only happen at the first cookie
					if (token == CookieToken.NameValuePair || token == CookieToken.Attribute)
					{
						cookie = new Cookie();
						// If the helper rejects the name, an empty name is set instead so that
						// parsing can go on.
						if (!CookierParserHelper.InternalSetName(cookie, _tokenizer.Name))
						{
							CookierParserHelper.InternalSetName(cookie, string.Empty);
						}

						cookie.Value = _tokenizer.Value;
						continue;
					}
				}

				switch (token)
				{
					case CookieToken.NameValuePair:
						switch (_tokenizer.Token)
						{
							case CookieToken.Comment:
								if (!comment)
								{
									// first time
									comment = true;
									cookie.Comment = _tokenizer.Value;
								}
								break;

							case CookieToken.CommentUrl:
								if (!commentUri)
								{
									// first time
									commentUri = true;
									Uri parsedUri;
									if (Uri.TryCreate(CheckQuoted(_tokenizer.Value), UriKind.Absolute, out parsedUri))
									{
										cookie.CommentUri = parsedUri;
									}
								}
								break;

							case CookieToken.Domain:
								if (!domain)
								{
									// first time
									domain = true;
									cookie.Domain = CheckQuoted(_tokenizer.Value);
								}
								break;

							// Expires and Max-Age share the expires flag, so whichever comes first
							// sets the date and the other is ignored.
							case CookieToken.Expires:
								if (!expires)
								{
									// first time
									expires = true;
									DateTime parsed;
									if (DateTime.TryParse(CheckQuoted(_tokenizer.Value), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed))
									{
										cookie.Expires = parsed;
									}
									else
									{
										// A date that does not parse leaves Expires unset and
										// clears the name rather than throwing.
										CookierParserHelper.InternalSetName(cookie, string.Empty);
									}
								}
								break;

							case CookieToken.MaxAge:
								if (!expires)
								{
									// first time
									expires = true;
									int parsedInt;
									if (Int32.TryParse(CheckQuoted(_tokenizer.Value), out parsedInt))
									{
										// Max-Age counts from the local time of parsing: a value
										// of 3600 sets Expires one hour after this line runs.
										cookie.Expires = DateTime.Now.AddSeconds((double)parsedInt);
									}
									else
									{
										CookierParserHelper.InternalSetName(cookie, string.Empty);
									}
								}
								break;

							case CookieToken.Path:
								if (!path)
								{
									// first time
									path = true;
									cookie.Path = _tokenizer.Value;
								}
								break;

							case CookieToken.Port:
								if (!port)
								{
									// first time
									port = true;
									// Setting Cookie.Port checks its format and can throw; any
									// failure clears the name.
									try
									{
										cookie.Port = _tokenizer.Value;
									}
									catch
									{
										CookierParserHelper.InternalSetName(cookie, string.Empty);
									}
								}
								break;

							case CookieToken.Version:
								if (!version)
								{
									// first time
									version = true;
									int parsedInt;
									if (Int32.TryParse(CheckQuoted(_tokenizer.Value), out parsedInt))
									{
										cookie.Version = parsedInt;
									}
									else
									{
										CookierParserHelper.InternalSetName(cookie, string.Empty);
									}
								}
								break;
						}
						break;

					case CookieToken.Attribute:
						switch (_tokenizer.Token)
						{
							case CookieToken.Discard:
								if (!discard)
								{
									discard = true;
									cookie.Discard = true;
								}
								break;

							case CookieToken.Secure:
								if (!secure)
								{
									secure = true;
									cookie.Secure = true;
								}
								break;

							case CookieToken.HttpOnly:
								// Unlike the other attributes this has no flag, because repeats
								// only set the same value.
								cookie.HttpOnly = true;
								break;

							case CookieToken.Port:
								if (!port)
								{
									// first time
									port = true;
									// A bare Port attribute with no value sets Port to an empty
									// string.
									cookie.Port = string.Empty;
								}
								break;

							default:
								// Inside a do-while, continue jumps to the loop condition, so
								// unknown attributes are skipped.
								continue;
						}
						break;
				}
			} while (!_tokenizer.Eof && !_tokenizer.EndOfCookie);

			return cookie;
		}

		public Cookie GetServer ()
		{
			Cookie cookie = _savedCookie;
			_savedCookie = null;

			// we only interesting in first time setting of these attributes
			bool domain = false;
			bool path = false;
			bool port = false;

			do
			{
				// A cookie saved from a Version pair has no name, so first stays true and the next
				// pair supplies its name and value.
				bool first = cookie == null || cookie.Name == null || cookie.Name.Length == 0;
				CookieToken token = _tokenizer.Next(first, false);

				if (first)
				{
					// this will only happen at the first cookie
					if (token == CookieToken.NameValuePair || token == CookieToken.Attribute)
					{
						if (cookie == null)
						{
							cookie = new Cookie();
						}

						if (!CookierParserHelper.InternalSetName(cookie, _tokenizer.Name))
						{
							CookierParserHelper.InternalSetName(cookie, string.Empty);
						}

						cookie.Value = _tokenizer.Value;
						continue;
					}
				}

				switch (token)
				{
					case CookieToken.NameValuePair:
						switch (_tokenizer.Token)
						{
							case CookieToken.Domain:
								if (!domain)
								{
									// first time
									domain = true;
									cookie.Domain = CheckQuoted(_tokenizer.Value);
								}
								break;

							case CookieToken.Path:
								if (!path)
								{
									// first time
									path = true;
									cookie.Path = _tokenizer.Value;
								}
								break;

							case CookieToken.Port:
								if (!port)
								{
									// first time
									port = true;
									try
									{
										cookie.Port = _tokenizer.Value;
									}
									catch (CookieException)
									{
										CookierParserHelper.InternalSetName(cookie, string.Empty);
									}
								}
								break;

							case CookieToken.Version:
								// this attribute is exclusive, so new cookie header can start after this.
								_savedCookie = new Cookie();

								int parsedInt;
								// Unlike the other values, the version text is not unquoted;
								// non-numeric text leaves the default version.
								if (Int32.TryParse(_tokenizer.Value, out parsedInt))
								{
									_savedCookie.Version = parsedInt;
								}
								// Returns the cookie built so far, which may be null; the saved
								// cookie is picked up on the next call.
								return cookie;

							case CookieToken.Unknown:
								// an unknown name-value pair starts a new cookie header.
								_savedCookie = new Cookie();
								if (!CookierParserHelper.InternalSetName(_savedCookie, _tokenizer.Name))
								{
									CookierParserHelper.InternalSetName(_savedCookie, string.Empty);
								}

								_savedCookie.Value = _tokenizer.Value;
								return cookie;
						}
						break;

					case CookieToken.Attribute:
						switch (_tokenizer.Token)
						{
							case CookieToken.Port:
								if (!port)
								{
									// first time
									port = true;
									cookie.Port = string.Empty;
								}
								break;
						}
						break;
				}
			} while (!_tokenizer.Eof && !_tokenizer.EndOfCookie);

			return cookie;
		}

		/// <summary>
		/// Removes one pair of surrounding double quotes: "abc" gives abc and "" gives an empty
		/// string, while a lone quote or unquoted text comes back unchanged.
		/// </summary>
		public static string CheckQuoted(string value)
		{
			if (value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
			{
				return value;
			}

			return value.Length == 2 ? string.Empty : value.Substring(1, value.Length - 2);
		}
	}
}
