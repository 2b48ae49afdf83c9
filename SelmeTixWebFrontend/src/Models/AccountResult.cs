/*
 * Base account-call result: status text, ok/fail status constants, error code and reason.
 */
namespace SelmeTix.WebFrontend.Models
{
    public class AccountResult
    {
        public const string ERRSTATUS_OK = "ok";
        public const string ERRSTATUS_FAIL = "fail";
        
        public string ErrorCode { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }
    }
}
