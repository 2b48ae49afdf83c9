/*
 * Read-only, enumerable view of package file entries, addressed by index or by an integer hash of
 * the file name. Entries can be opened as streams or unpacked into a caller-supplied stream, with
 * bools reporting success.
 */
using SelmeTix.Installation.Package;
using System.Collections.Generic;
using System.IO;

namespace SelmeTix.Installation
{
    public
    interface IReadOnlyFileTable : IEnumerable<FileTableEntry>
    {
        int NumEntries { get; }
        FileTableEntry this[int index] { get; }

        bool ContainsFileWithName( int nameHashCode );
        bool TryGetEntryByName( int nameHashCode, out FileTableEntry entry );
        FileTableStreamInfo OpenStreamByIndex( int index );
        FileTableStreamInfo OpenStreamByName( int nameHashCode );
        bool UnpackFileToStreamByName( Stream stream, int nameHashCode );
        bool UnpackFileToStreamByIndex( Stream stream, int index );
    }
}
