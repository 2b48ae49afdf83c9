namespace SelmeTix.Installation.Manifest.Windows
{
    /// <summary>
    /// Action IDs of the Windows actions; the numbers are those of
    /// SelmeTix.Installation.Actions.Windows.WindowsActions, which the Windows engine reads them by.
    /// </summary>
    public enum OpCodes : ushort
    {
        Shortcut = 2002,
        ServiceInstall = 2003,
        ServiceControl = 2004,
    }
}
