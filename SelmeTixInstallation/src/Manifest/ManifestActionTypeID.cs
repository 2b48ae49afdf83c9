namespace SelmeTix.Installation.Manifest
{
    /// <summary>
    /// Action IDs written in front of serialized actions; the numbers are those of
    /// <see cref="SelmeTix.Installation.Actions.SharedActions"/>, which the engine reads them by.
    /// </summary>
    public enum ManifestActionTypeID : ushort
    {
        ExePackage = 5,
        SelmeTixAction = 6,
        PrimaryExecutable = 10,
    }
}
