/*
 * Numbers the chunk kinds 1 through 8, with 0 reserved as Unknown.
 */
namespace SelmeTix.Installation.Package
{
    public enum INDChunkID
    {
        Unknown = 0,
        ProductInfo = 1,
        Manifest = 2,
        Variables = 3,
        Dependencies = 4,
        Directories = 5,
        Features = 6,
        Components = 7,
        FileTable = 8,

    }
}
