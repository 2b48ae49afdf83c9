/*
 * Application name paired with its version, kept as text, not Version.
 */
using System;

namespace SelmeTix.WebFrontend
{
    public class VersionInfo
    {
        public string AppName { get; set; }
        public string Version { get; set; }
    }
}
