/*
 * Pairs a numeric user ID with that user's encrypted token string.
 */
namespace SelmeTix.WebFrontend
{
    public class ServerUserTokenIdentity
    {
        public int UserID { get; set; }
        public string EncryptedToken { get; set; }
    }
}
