/*
 * Three window display modes a shortcut can specify; Normal is 0.
 */
namespace SelmeTix.Installation.Manifest.Windows
{
    public enum ShortcutShowWindowCmd
    {
        Normal,
        Maximized,
        MinimizedNoActive,
    }
}
