/*
 * Named integer product IDs for the installer and launcher products.
 */
namespace SelmeTix.WebFrontend
{
    public static class GlobalProductID
    {
        public const int SelmeTixInstall = 0;
        public const int SelmeTixLauncher = 1;
    }
}
