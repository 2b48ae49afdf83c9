/*
 * Reads a versioned table of file entries from a binary stream and gives access to each entry's
 * contents, which follow the table in the same stream. Deserialize is the only way to build an
 * instance. It records each entry's byte offset relative to the start of the data section, and an
 * index by name hash. Stored entries are read straight from the shared base stream. Compressed
 * entries are either decompressed once into a cached temporary file (the OpenStream methods) or,
 * when not yet cached, decompressed directly into a caller's stream (the UnpackFileToStream
 * methods); Dispose deletes the cached temporary files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Represents a table containing entries that represent file and directory paths.
    /// </summary>
    public class FileTable : IReadOnlyFileTable
    {
        /// <summary>
        /// Pairs an entry with its position in m_entries, so a name-hash lookup can reach that
        /// entry's offset and cache slot.
        /// </summary>
        private class DictEntry
        {
            public FileTableEntry Entry { get; private set; }

            public int Index { get; private set; }

            public DictEntry(FileTableEntry entry, int index)
            {
                this.Entry = entry;
                this.Index = index;
            }
        }

        /// <summary>
        /// A decompressed entry held in a temporary file: the file path plus the open read-write
        /// stream on it. GetFileStream opens the file with FileShare.Delete, which allows deleting
        /// it while this stream is still open.
        /// </summary>
        private class StreamEntry : IDisposable
        {
            public string Path { get; private set; }
            public Stream Stream { get; private set; }

            public StreamEntry(string path, Stream stream)
            {
                this.Path = path;
                this.Stream = stream;
            }

            public void Dispose()
            {
                File.Delete(this.Path);
                this.Stream.Dispose();
            }
        }
        
        #region Fields
        /// <summary>
        /// The stream the table was read from, shared by every entry read, so each read seeks it
        /// first.
        /// </summary>
        private Stream m_baseStream = null;
        private FileTableEntry[] m_entries = null;
        /// <summary>
        /// Per-index cache of decompressed entries; a slot stays null until GetFileStream has fully
        /// decompressed that entry.
        /// </summary>
        private StreamEntry[] m_entryStreams = null;
        private Dictionary<int, DictEntry> m_entryDict = null;
        /// <summary>
        /// Offset of each entry's data relative to m_fileDataOffset, filled in by Deserialize.
        /// </summary>
        private long[] m_entryOffsets = null;
        /// <summary>
        /// Base stream position just after the last entry record, where the entries' data begins.
        /// </summary>
        private long m_fileDataOffset = 0L;
        #endregion

        #region Properties
        /// <summary>
        /// Instances are only created by Deserialize, so m_entries is never null here.
        /// </summary>
        public int NumEntries { get { return m_entries.Length; } }
        public FileTableEntry this[int index] { get { return m_entries[index]; } }
        #endregion

        private FileTable()
        {
        }
        
        /// <summary>
        /// Returns true if a file or directory with the specified name hash code exists in this table.
        /// </summary>
        /// <param name="nameHashCode"></param>
        /// <returns></returns>
        public bool ContainsFileWithName(int nameHashCode)
        {
            // Matches on the hash alone; FileName is not compared.
            return m_entryDict.ContainsKey(nameHashCode);
        }

        public bool TryGetEntryByName(int nameHashCode, out FileTableEntry entry)
        {
            if(m_entryDict.TryGetValue(nameHashCode, out DictEntry dictEntry))
            {
                entry = dictEntry.Entry;
                return true;
            }
            else
            {
                entry = null;
                return false;
            }
        }

        /// <summary>
        /// Reads the format version (it must be 8), a non-negative entry count and that many entry
        /// records, then records the stream position as the start of the data section. Offsets
        /// accumulate in table order, using the compressed size when it is non-zero. For example,
        /// an entry with FileSize 100 (stored) and one with FileSize 200 compressed to 40 give the
        /// third entry offset 0 + 100 + 40 = 140. The reader's base stream is kept for later reads,
        /// so it must stay open and seekable.
        /// </summary>
        public static FileTable Deserialize(BinaryReader rdr)
        {
            FileTable output = new FileTable();
            output.m_baseStream = rdr.BaseStream;

            ushort version = rdr.ReadUInt16();
            if (version != 8)
            {
                throw new System.IO.InvalidDataException("Invalid or corrupt file table.");
            }

            int numEntries = rdr.ReadInt32();
            if (numEntries < 0)
            {
                throw new InvalidDataException("The number of files in the file table must be >= 0.");
            }

            output.m_entries = new FileTableEntry[numEntries];
            output.m_entryStreams = new StreamEntry[numEntries];
            output.m_entryDict = new Dictionary<int, DictEntry>(numEntries);
            output.m_entryOffsets = new long[numEntries];

            long offset = 0L;
            for (int i = 0; i < output.m_entries.Length; i++)
            {
                FileTableEntry entry = FileTableEntry.Deserialize(rdr);

                // Two entries with the same name hash would make name lookups ambiguous, so the
                // whole table is rejected.
                if (output.m_entryDict.ContainsKey(entry.NameHashCode))
                {
                    throw new InvalidDataException(String.Format("Duplicate file table entry with name {0}.", entry.NameHashCode));
                }

                output.m_entries[i] = entry;
                output.m_entryDict[entry.NameHashCode] = new DictEntry(entry, i);
                output.m_entryOffsets[i] = offset;
                offset += entry.CompressedFileSize > 0 ? entry.CompressedFileSize : entry.FileSize;
            }

            output.m_fileDataOffset = rdr.BaseStream.Position;
            return output;
        }

        /// <summary>
        /// For a stored entry, returns a reader on the base stream positioned at the entry. That
        /// reader is not bounded, so entry.FileSize tells how many bytes belong to the entry, and
        /// leaveOpen keeps the base stream open when the reader is disposed. A compressed entry is
        /// decompressed on its first request into a temporary file, which stays cached and is
        /// rewound on later requests. Readers on the base stream share one position, so opening
        /// another entry moves it under an earlier reader.
        /// </summary>
        private FileTableStreamInfo GetFileStream(int index, FileTableEntry entry)
        {
            if (entry.CompressedFileSize == 0)
            {
                m_baseStream.Seek(m_fileDataOffset + m_entryOffsets[index], SeekOrigin.Begin);
                return new FileTableStreamInfo(entry, new BinaryReader(m_baseStream, Encoding.UTF8, true), null);
            }
            else
            {
                StreamEntry sw = m_entryStreams[index];
                if (sw == null)
                {
                    m_baseStream.Seek(m_fileDataOffset + m_entryOffsets[index], SeekOrigin.Begin);

                    // GetTempFileName creates an empty file, and FileMode.Create reopens it for
                    // writing.
                    string path = Path.GetTempFileName();
                    Stream tempStream = File.Open(path, FileMode.Create, FileAccess.ReadWrite,
                            FileShare.Read | FileShare.Delete);
                    
                    sw = new StreamEntry(path, tempStream);

                    try
                    {
                        // The ChildStream is given the entry's start position and
                        // CompressedFileSize as its bounds within the base stream.
                        using (GZipStream uncompressor = new GZipStream(
                                new ChildStream(m_baseStream, m_baseStream.Position, entry.CompressedFileSize, true),
                                CompressionMode.Decompress))
                        {
                            uncompressor.CopyTo(tempStream);
                        }
                    }
                    catch
                    {
                        // A partly filled temp file is deleted, not cached, so the next request
                        // decompresses the entry again.
                        sw.Dispose();
                        throw;
                    }
                    // The entry is cached only after a complete decompression, so a failed attempt
                    // is never reused.
                    m_entryStreams[index] = sw;

                    tempStream.Flush();
                    // Rewinds so the caller reads from the first decompressed byte.
                    tempStream.Seek(0, SeekOrigin.Begin);
                }
                else
                {
                    sw.Stream.Seek(0L, SeekOrigin.Begin);
                }

                // The returned path lets the caller reach the decompressed file by name, and
                // IsTempFile is derived from it.
                return new FileTableStreamInfo(entry, new BinaryReader(sw.Stream, Encoding.UTF8, true), sw.Path);
            }
        }

        /// <summary>
        /// Copies an entry's uncompressed contents into stream. Stored entries and already cached
        /// ones copy exactly FileSize bytes and return false if the source ends early. An uncached
        /// compressed entry is decompressed directly into stream without filling the cache, and
        /// true is returned once decompression finishes.
        /// </summary>
        private bool UnpackFileToStream(int index, FileTableEntry entry, Stream stream)
        {
            if (entry.CompressedFileSize == 0)
            {
                m_baseStream.Seek(m_fileDataOffset + m_entryOffsets[index], SeekOrigin.Begin);
                return CopyStream(m_baseStream, stream, entry.FileSize);
            }
            else
            {
                StreamEntry se = m_entryStreams[index];
                if (se == null)
                {
                    m_baseStream.Seek(m_fileDataOffset + m_entryOffsets[index], SeekOrigin.Begin);

                    using (GZipStream dcmp = new GZipStream(
                                new ChildStream(m_baseStream, m_baseStream.Position, entry.CompressedFileSize, true),
                                CompressionMode.Decompress))
                    {
                        dcmp.CopyTo(stream);
                    }

                    return true;
                }
                else
                {
                    se.Stream.Seek(0L, SeekOrigin.Begin);
                    return CopyStream(se.Stream, stream, entry.FileSize);
                }
            }
        }

        /// <summary>
        /// Copies up to sourceSize bytes in 4096-byte chunks and returns true only when all of them
        /// were copied. With sourceSize 0, the first read asks for 0 bytes, gets 0, and the result
        /// is true. With sourceSize 10000 and a source that ends after 6000 bytes, 4000 bytes
        /// remain when a read returns 0, so the result is false.
        /// </summary>
        private static bool CopyStream(Stream sourceStream, Stream destStream, long sourceSize)
        {
            byte[] buffer = new byte[4096];
            int read = 0;

            long remaining = sourceSize;
            do
            {
                // The minimum never exceeds 4096, so it fits in an int.
                read = sourceStream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                if (read <= 0)
                {
                    break;
                }

                destStream.Write(buffer, 0, read);
                remaining -= read;
            }
            while (remaining > 0);

            return remaining <= 0;
        }

        public FileTableStreamInfo OpenStreamByIndex(int index)
        {
            FileTableEntry entry = m_entries[index];
            return GetFileStream(index, entry);
        }

        /// <summary>
        /// Returns a <see cref="Stream"/> object containing the file with the specified name hash code.
        /// </summary>
        /// <param name="nameHashCode"></param>
        /// <returns></returns>
        public FileTableStreamInfo OpenStreamByName(int nameHashCode)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown hash;
            // TryGetEntryByName tests for the hash without throwing.
            DictEntry dent = m_entryDict[nameHashCode];
            return GetFileStream(dent.Index, dent.Entry);
        }

        public bool UnpackFileToStreamByName(Stream stream, int nameHashCode)
        {
            DictEntry dent = m_entryDict[nameHashCode];
            return UnpackFileToStream(dent.Index, dent.Entry, stream);
        }

        public bool UnpackFileToStreamByIndex(Stream stream, int index)
        {
            FileTableEntry entry = m_entries[index];
            return UnpackFileToStream(index, entry, stream);
        }

        /// <summary>
        /// Yields entries in table order, which matches the indices used by OpenStreamByIndex.
        /// </summary>
        public IEnumerator<FileTableEntry> GetEnumerator()
        {
            foreach(FileTableEntry entry in m_entries)
            {
                yield return entry;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_entries.GetEnumerator();
        }

        /// <summary>
        /// Disposes each cached temporary stream and deletes its file, ignoring any error from the
        /// File.Delete call here; the base stream is not disposed.
        /// </summary>
        public void Dispose()
        {
            foreach(StreamEntry entry in m_entryStreams)
            {
                if(entry != null)
                {
                    entry.Dispose();
                    try
                    {
                        File.Delete(entry.Path);
                    }
                    catch (Exception) { }
                }
            }
        }
    }
}
