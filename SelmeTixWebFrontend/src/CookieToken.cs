namespace SelmeTix.WebFrontend
{
	/// <summary>
	/// What CookieTokenizer.Next read (NameValuePair or Attribute), and which cookie attribute
	/// its name is (CookieTokenizer.Token).
	/// </summary>
	public enum CookieToken
	{
		NameValuePair,
		Attribute,
		Comment,
		CommentUrl,
		Domain,
		Expires,
		MaxAge,
		Path,
		Port,
		Version,
		Discard,
		Secure,
		HttpOnly,
		Unknown
	}
}
