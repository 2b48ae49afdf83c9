/*
 * Platform codes, sent as short integers in product query strings.
 */
namespace SelmeTix.WebFrontend
{
    public enum ProductPlatform
    {
        Unknown = 0,
        WindowsPC = 1,
    }
}
