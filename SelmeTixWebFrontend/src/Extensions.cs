/*
 * Extension helpers used around cookies, strings and patch entries. Cookies can be copied with
 * Clone and written out as Set-Cookie style text in two forms: ToCacheString writes an absolute
 * Expires date through ToCookieDateTime, while ToServerString writes a Max-Age counted from now. A
 * cookie whose Expires is DateTime.MinValue, which MakeSessionCookie sets, gets neither field.
 * SubstringTrim trims whitespace inside a range of a string, and the PatchEntry helpers turn
 * Base64 hash text into SHA256Hash objects.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using SelmeTix.WebFrontend.Models;

namespace SelmeTix.WebFrontend
{
	public static class Extensions
	{
		/// <summary>
		/// Formats as short day name, two-digit day, short month name, four-digit year and a
		/// 24-hour time followed by a literal GMT, using invariant names.
		/// </summary>
		public static string ToCookieDateTime (this DateTime dt)
		{
			// Values within a day of either end of the DateTime range are formatted as they are,
			// which keeps the UTC shift away from those limits.
			if (dt < DateTime.MaxValue.AddDays (-1) &&
				dt > DateTime.MinValue.AddDays (1)) {
				dt = dt.ToUniversalTime ();
			}

			return dt.ToString (
				"ddd, dd-MMM-yyyy HH':'mm':'ss 'GMT'",
				DateTimeFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Port and Path are copied only when they are not blank; the other attributes are copied
		/// directly.
		/// </summary>
		public static Cookie Clone (this Cookie cookie)
		{
			Cookie clone = new Cookie (cookie.Name, cookie.Value);

			if (!String.IsNullOrWhiteSpace (cookie.Port)) {
				clone.Port = cookie.Port;
			}

			if (!String.IsNullOrWhiteSpace (cookie.Path)) {
				clone.Path = cookie.Path;
			}

			clone.Domain = cookie.Domain;
			clone.Comment = cookie.Comment;
			clone.CommentUri = cookie.CommentUri;
			clone.HttpOnly = cookie.HttpOnly;
			clone.Discard = cookie.Discard;
			clone.Expires = cookie.Expires;
			clone.Version = cookie.Version;
			clone.Secure = cookie.Secure;

			return clone;
		}

		/// <summary>
		/// Returns null when both name and value are empty, because the text would be just "=".
		/// </summary>
		public static string ToCacheString (this Cookie cookie)
		{
			StringBuilder cookieString = new StringBuilder ();
			cookieString.Append (cookie.Name);
			cookieString.Append ("=");
			cookieString.Append (cookie.Value);
			if (cookie.Comment != null && cookie.Comment.Length > 0) {
				cookieString.Append ("; ");
				cookieString.Append ("Comment");
				cookieString.Append ("=");
				cookieString.Append (cookie.Comment);
			}
			if (cookie.CommentUri != null) {
				cookieString.Append ("; ");
				cookieString.Append ("CommentURL");
				cookieString.Append ("=");
				cookieString.Append ("\"");
				cookieString.Append (cookie.CommentUri.ToString ());
				cookieString.Append ("\"");
			}
			if (cookie.Discard) {
				cookieString.Append ("; ");
				cookieString.Append ("Discard");
			}
			if (!String.IsNullOrWhiteSpace (cookie.Domain)) {
				cookieString.Append ("; ");
				cookieString.Append ("Domain");
				cookieString.Append ("=");
				cookieString.Append (cookie.Domain);
			}
			// MinValue marks a session cookie, so no Expires is written for it.
			if (cookie.Expires != DateTime.MinValue) {
				cookieString.Append ("; ");
				cookieString.Append ("Expires");
				cookieString.Append ("=");
				cookieString.Append (cookie.Expires.ToCookieDateTime ());
			}
			if (!String.IsNullOrWhiteSpace (cookie.Path)) {
				cookieString.Append ("; ");
				cookieString.Append ("Path");
				cookieString.Append ("=");
				cookieString.Append (cookie.Path);
			}
			if (cookie.Secure) {
				cookieString.Append ("; ");
				cookieString.Append ("Secure");
			}
			if (cookie.HttpOnly) {
				cookieString.Append ("; ");
				cookieString.Append ("HttpOnly");
			}
			// Port is written only for cookies with a version above zero, and Version itself is
			// written right after it.
			if (cookie.Version > 0 && !string.IsNullOrWhiteSpace (cookie.Port)) {
				cookieString.Append ("; ");
				cookieString.Append ("Port");
				cookieString.Append ("=");
				cookieString.Append (cookie.Port);
			}
			if (cookie.Version > 0) {
				cookieString.Append ("; ");
				cookieString.Append ("Version");
				cookieString.Append ("=");
				cookieString.Append (cookie.Version.ToString (NumberFormatInfo.InvariantInfo));
			}

			if (cookieString.ToString() != "=")
				return cookieString.ToString();
			else
				return null;
		}

		/// <summary>
		/// Like ToCacheString, but writes Max-Age in place of Expires and leaves out Secure and
		/// HttpOnly.
		/// </summary>
		public static string ToServerString (this Cookie cookie)
		{
			StringBuilder cookieString = new StringBuilder ();
			cookieString.Append (cookie.Name);
			cookieString.Append ("=");
			cookieString.Append (cookie.Value);
			if (cookie.Comment != null && cookie.Comment.Length > 0) {
				cookieString.Append ("; ");
				cookieString.Append ("Comment");
				cookieString.Append ("=");
				cookieString.Append (cookie.Comment);
			}
			if (cookie.CommentUri != null) {
				cookieString.Append ("; ");
				cookieString.Append ("CommentURL");
				cookieString.Append ("=");
				cookieString.Append ("\"");
				cookieString.Append (cookie.CommentUri.ToString ());
				cookieString.Append ("\"");
			}
			if (cookie.Discard) {
				cookieString.Append ("; ");
				cookieString.Append ("Discard");
			}
			if (!String.IsNullOrWhiteSpace (cookie.Domain)) {
				cookieString.Append ("; ");
				cookieString.Append ("Domain");
				cookieString.Append ("=");
				cookieString.Append (cookie.Domain);
			}
			if (cookie.Expires != DateTime.MinValue) {
				// Expires is moved to local time to match DateTime.Now: an expiry 90 seconds ahead
				// gives Max-Age=90, and a past expiry is clamped to 0.
				int seconds = (int)(cookie.Expires.ToLocalTime () - DateTime.Now).TotalSeconds;
				if (seconds < 0) {
					seconds = 0;
				}
				cookieString.Append ("; ");
				cookieString.Append ("Max-Age");
				cookieString.Append ("=");
				cookieString.Append (seconds.ToString (NumberFormatInfo.InvariantInfo));
			}
			if (!String.IsNullOrWhiteSpace (cookie.Path)) {
				cookieString.Append ("; ");
				cookieString.Append ("Path");
				cookieString.Append ("=");
				cookieString.Append (cookie.Path);
			}
			if (cookie.Version > 0 && !string.IsNullOrWhiteSpace (cookie.Port)) {
				cookieString.Append ("; ");
				cookieString.Append ("Port");
				cookieString.Append ("=");
				cookieString.Append (cookie.Port);
			}
			if (cookie.Version > 0) {
				cookieString.Append ("; ");
				cookieString.Append ("Version");
				cookieString.Append ("=");
				cookieString.Append (cookie.Version.ToString (NumberFormatInfo.InvariantInfo));
			}

			if (cookieString.ToString () != "=")
				return cookieString.ToString ();
			else
				return null;
		}

		public static void MakeSessionCookie (this Cookie cookie)
		{
			// Setting MinValue makes both string writers leave out the expiry field.
			cookie.Expires = DateTime.MinValue;
		}

		public static bool MatchesDomain (this Cookie cookie, Uri uri)
		{
			// With a leading dot the host is prefixed with a dot before a suffix test, so ".b.c"
			// matches hosts "a.b.c" and "b.c" but not "xb.c"; without one the host must equal the
			// domain, ignoring case.
			if (cookie.Domain.StartsWith ("."))
				return ("." + uri.Host).EndsWith (cookie.Domain, StringComparison.OrdinalIgnoreCase);
			else
				return cookie.Domain.TrimStart ('.').Equals (uri.Host, StringComparison.OrdinalIgnoreCase);
		}

		public static string SubstringTrim (this string value, int startIndex)
		{
			return SubstringTrim (value, startIndex, value.Length - startIndex);
		}

		/// <summary>
		/// Skips whitespace from both ends of the range without trimming a copy first; for value "
		/// ab " from index 0 the start moves to 2 and the end to 3, giving "ab".
		/// </summary>
		public static string SubstringTrim (this string value, int startIndex, int length)
		{
			if (length == 0) {
				return string.Empty;
			}

			int endIndexTrim = startIndex + length - 1;
			for (; startIndex <= endIndexTrim && Char.IsWhiteSpace (value[startIndex]); startIndex++)
				;
			for (; endIndexTrim >= startIndex && Char.IsWhiteSpace (value[endIndexTrim]); endIndexTrim--)
				;
			int finalLength = endIndexTrim - startIndex + 1;
			// An all-whitespace range pushes the start past the end, so the length comes out as 0
			// here.
			if (finalLength == 0) {
				return String.Empty;
			}

			// The string itself is returned when nothing was trimmed and the range covered all of
			// it.
			return finalLength == value.Length
				? value
				: value.Substring (startIndex, finalLength);
		}

		/// <summary>
		/// A blank hash gives null; text that is not valid Base64 makes Convert.FromBase64String
		/// throw a FormatException.
		/// </summary>
		public static SHA256Hash GetPackageHashCode (this PatchEntry entry)
		{
			if (String.IsNullOrWhiteSpace(entry.PackageFileHash))
				return null;

			return new SHA256Hash (Convert.FromBase64String (entry.PackageFileHash));
		}

		public static SHA256Hash GetPatchHashCode (this PatchEntry entry)
		{
			if (String.IsNullOrWhiteSpace(entry.PatchFileHash))
					return null;
			return new SHA256Hash (Convert.FromBase64String (entry.PatchFileHash));
		}
	}
}
