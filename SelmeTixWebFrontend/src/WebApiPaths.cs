/*
 * Relative endpoint paths for the web API. Every path except AccountLogin sits under the api/v1/
 * prefix.
 */
using System;

namespace SelmeTix.WebFrontend
{
    public static class WebApiPaths
    {
        public const string AccountLogin = "Account/Login";
        public const string ApiBasePath = "api/v1/";

        /// <summary>
        /// These constants are concatenated from ApiBasePath, so editing it changes each one below.
        /// The products paths written as literals in WebClientProducts are not built from it.
        /// </summary>
        public const string LauncherIdentity = ApiBasePath + "Launcher/Identity";
        public const string ServersAuthenticateUser = ApiBasePath + "Servers/AuthenticateUser";
        public const string LauncherProductFeatures = ApiBasePath + "Launcher/ProductFeatures";
        public const string LauncherProducts = ApiBasePath + "Products/Index";
        public const string LauncherProductNews = ApiBasePath + "Launcher/ProductNews";
        public const string LauncherReportBug = ApiBasePath + "Launcher/ReportBug";
        public const string ServersIndex = ApiBasePath + "Servers/Index";
        public const string LauncherLatestVersion = ApiBasePath + "Launcher/LatestVersion";
        public const string LauncherProductPatches = ApiBasePath + "Launcher/ProductPatches";
    }
}
