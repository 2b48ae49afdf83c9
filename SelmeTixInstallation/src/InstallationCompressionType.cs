/*
 * Compression kinds known here: None is 0 and GZip is 1.
 */
namespace SelmeTix.Installation
{
    public
    enum InstallationCompressionType
    {
        None = 0,
        GZip = 1,
    }
}
