/*
 * Outcome categories for a web API call, with NoError as the default.
 */
namespace SelmeTix.WebFrontend
{
    public enum WebAPIError
    {
        NoError,
        Connection,
        InvalidData,
        Unauthorized
    }
}
