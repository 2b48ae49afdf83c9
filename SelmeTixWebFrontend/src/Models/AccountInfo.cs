/*
 * Plain data holder for an account's name, full name, email and creation time.
 */
using System;

namespace SelmeTix.WebFrontend.Models
{
    public class AccountInfo
    {
        public string AccountName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
