/*
 * Carry the result of an API call as an error code, a payload and a message; the generic form
 * types the payload and counts NoError as success.
 */
using System;
namespace SelmeTix.WebFrontend
{
	public class WebAPIResult
	{
		public WebAPIError Error { get; set; }

		public Object Object { get; set; }

		public string ErrorMessage { get; set; }
	}

	public class WebAPIResult<T>
	{
		public WebAPIError Error { get; set; }

		public T Object { get; set; }

		public string ErrorMessage { get; set; }

		public bool IsSuccess { get { return Error == WebAPIError.NoError; } }
	}
}
