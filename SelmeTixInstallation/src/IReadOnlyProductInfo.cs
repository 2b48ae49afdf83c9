/*
 * Read-only product metadata: version, display name, support links and contacts, company name, the
 * compression used, and the default installation hive.
 */
using SelmeTix.Installation.Manifest;
using System;

namespace SelmeTix.Installation
{
    public
    interface IReadOnlyProductInfo
    {
        Version Version { get; }
        string DisplayName { get; }
        Uri HelpLink { get; }
        string HelpTelephone { get; }
        Uri InfoAboutLink { get; }
        Uri UpdateInfoLink { get; }
        string Comments { get; }
        string Contact { get; }
        ProductCompressionType Compression { get; }
        InstallationHive DefaultHive { get; }
        string CompanyName { get; }
    }
}
