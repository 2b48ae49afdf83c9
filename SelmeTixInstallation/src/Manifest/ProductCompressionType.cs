/*
 * Chooses between GZip compression and no compression for product data.
 */
namespace SelmeTix.Installation.Manifest
{
    public enum ProductCompressionType
    {
        GZip,
        None,
    }
}
