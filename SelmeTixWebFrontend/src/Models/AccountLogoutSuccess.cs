/*
 * Logout result extending AccountResult with the forums logout URL string.
 */
namespace SelmeTix.WebFrontend.Models
{
    public class AccountLogoutSuccess : AccountResult
    {
        public string ForumsLogoutUrl { get; set; }
    }
}
