/*
 * Query parameters for a news page: app name, offset and count.
 */
namespace SelmeTix.WebFrontend
{
    public class NewsRequest
    {
        public string AppName { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
    }
}
