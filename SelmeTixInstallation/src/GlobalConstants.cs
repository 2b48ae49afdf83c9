/*
 * ChunkHeaderSize is the byte size of a ushort, which is 2.
 */
namespace SelmeTix.Installation
{
    public
    static
    class GlobalConstants
    {
        public const int ChunkHeaderSize = sizeof( ushort );
    }
}
