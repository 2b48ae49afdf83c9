/*
 * Login result extending AccountResult with ForumsSSOUrl and a Redirect string.
 */
namespace SelmeTix.WebFrontend.Models
{
    public class AccountLoginSuccess : AccountResult
    {
        public string ForumsSSOUrl { get; set; }
        public string Redirect { get; set; }
    }
}
