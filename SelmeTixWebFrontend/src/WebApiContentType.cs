namespace SelmeTix.WebFrontend
{
    /// <summary>
    /// Determines what content type the web API requests that the service sends its results.
    /// </summary>
    public enum WebApiContentType
    {
        /// <summary>
        /// Json is 0, so it is the default when no content type is set.
        /// </summary>
        Json,
        Xml
    }
}
