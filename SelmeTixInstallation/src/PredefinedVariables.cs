using SelmeTix.WebFrontend;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Variables every engine supplies at install time.
    /// </summary>
    public static class PredefinedVariables
    {
        private static readonly string[] m_ids = { "InstallDir", "InstallationHive", "LoginCookie" };

        /// <summary>
        /// Adds an empty stand-in for each predefined variable, so a manifest can refer to them
        /// while it is built and cannot define its own under their IDs.
        /// </summary>
        public static void CreatePredefinedVariablePlaceholders(Dictionary<string, IReadOnlyInstallationVariable> variables)
        {
            foreach (string id in m_ids)
            {
                variables[id] = new ReadOnlyStringInstallationVariableValue(id, "");
            }
        }

        /// <summary>
        /// The LoginCookie variable holds the login cookie in its Set-Cookie form, protected for
        /// the current user (DPAPI) and base64-encoded. This turns it back into the cookie.
        /// </summary>
        public static Cookie UnencryptLoginCookie(string value)
        {
            byte[] cookie = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
            return new CookieParser(Encoding.UTF8.GetString(cookie)).Get();
        }
    }
}
