namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Represents a manifest for the Windows product platform
    /// </summary>
    public class WindowsProductEntry : ProductEntry
    {
    }
}
