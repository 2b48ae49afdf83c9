using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelmeTix
{
    /// <summary>
    /// <para>This class concat multiple streams into a single read-only stream,the multiple streams work in a sequence by order.</para>
    /// <para>这个类将多个数据流串接成一个单一的只读流，由顺序在启动一个数据流之前，会读取上一个数据流的所有信息。</para>
    /// </summary>
    public class ReadOnlyStreamConcat : Stream
    {
        IReadOnlyList<Stream> m_streams;
        /// <summary>
        /// m_position starts from the first stream's current position, not from zero, and grows by
        /// every byte read.
        /// </summary>
        long m_position,m_basePosition;
        /// <summary>
        /// This index only moves forward, so a stream that has returned 0 is never read again.
        /// </summary>
        int m_currentStream=0;
        #region Stream implementation
        /// <summary>
        /// <para>The concatenated stream is always readable.</para>
        /// </summary>
        public override bool CanRead { get { return true; } }
        /// <summary>
        /// <para>The concatenated stream is not seekable.</para>
        /// </summary>
        public override bool CanSeek { get { return false; } }
        /// <summary>
        /// <para>The concatenated stream is not writable.</para>
        /// </summary>
        public override bool CanWrite { get { return false; } }
        /// <summary>
        /// <para>Getting the length of the concatenated stream is not supported.</para>
        /// </summary>
        public override long Length { get { throw new NotSupportedException("Seeking is not supported."); } }
        /// <summary>
        /// <para>Get the position in bytes of the concatenated stream.</para>
        /// </summary>
        /// <remarks>
        /// Setting the position is not supported.
        /// </remarks>
        public override long Position { get { return m_position; } set { throw new NotSupportedException("Seeking is not supported."); } }
        /// <summary>
        /// <para>Concatenates the given streams.</para>
        /// <para>将给定的数据流链接。</para>
        /// </summary>
        /// <param name="streams">
        /// <para>The streams to concatenate.</para>
        /// </param>
        public ReadOnlyStreamConcat(params Stream[] streams) : this((IEnumerable<Stream>)streams) { }
        /// <param name="streams">
        /// <para>The streams to concatenate.</para>
        /// </param>
        public ReadOnlyStreamConcat(IEnumerable<Stream> streams)
        {
            // The caller's sequence is copied into a new list, so later changes to it do not
            // affect reading. A null sequence throws from the List constructor.
            m_streams = new System.Collections.Generic.List<Stream>(streams);
            // At least one stream is needed, because the starting position is read from the first
            // one.
            if (m_streams.Count == 0) { throw new ArgumentException("There must be at least 1 stream."); }
            m_position = m_streams[0].Position;
            m_basePosition = m_position;
        }
        /// <summary>
        /// <para>Cannot flush a read only stream,will raise <see cref="NotSupportedException">NotSupportedException</see>.</para>
        /// </summary>
        /// <exception cref="NotSupportedException">When you call this method it will instantly raise <see cref="NotSupportedException">NotSupportedException</see>.</exception>
        public override void Flush() { throw new NotSupportedException("Flushing is not supported."); }
        /// <summary>
        /// <para>Read from the concatenated streams to buffer.</para>
        /// </summary>
        /// <param name="buffer">
        /// <para>The buffer that the concatenated streams will be written to.</para>
        /// </param>
        /// <param name="offset">
        /// <para>The starting offset to the buffer.</para>
        /// </param>
        /// <param name="count">
        /// <para>How many bytes to read.</para>
        /// </param>
        /// <returns>
        /// <para>How many bytes were readed.</para>
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // This fills up to count bytes across stream boundaries, and a return of 0 from the
            // current stream moves to the next. Fewer than count bytes come back only once the
            // last stream has ended, and every later call returns 0. A count of 0 returns 0
            // without touching any stream.
            int result = 0;
            while (m_currentStream < m_streams.Count && result < count)
            {
                int remaining = count - result;
                int bytesRead = m_streams[m_currentStream].Read(buffer, offset, remaining);
                if (bytesRead > 0)
                {
                    result += bytesRead;
                    // offset moves forward by each partial read, so the next stream writes after
                    // the bytes already placed.
                    offset += bytesRead;
                    m_position += bytesRead;
                }
                else
                {
                    m_currentStream++;
                }
            }
            return result;
        }
        /// <summary>
        /// <para>Cannot seek a read only stream,will raise <see cref="NotSupportedException">NotSupportedException</see>.</para>
        /// </summary>
        /// <exception cref="NotSupportedException">When you call this method it will instantly raise <see cref="NotSupportedException">NotSupportedException</see>.</exception>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking is not supported.");
        }
        /// <summary>
        /// <para>Cannot set the length of this concatenated stream.</para>
        /// </summary>
        /// <param name="value">
        /// <para>Unused.</para>
        /// </param>
        /// <exception cref="NotSupportedException">
        /// <para>Attempting to set the length always raise <see cref="NotSupportedException">NotSupportedException</see>.</para>
        /// </exception>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("Setting the stream length is not supported.");
        }
        /// <summary>
        /// <para>Cannot write the concatenated stream.</para>
        /// </summary>
        /// <param name="buffer">
        /// <para>Unused.</para>
        /// </param>
        /// <param name="offset">
        /// <para>Unused.</para>
        /// </param>
        /// <param name="count">
        /// <para>Unused.</para>
        /// </param>
        /// <exception cref="NotSupportedException">When you call this method, it will raise <see cref="NotSupportedException">NotSupportedException</see>.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Writing is not supported.");
        }
        /// <summary>
        /// <para>Dispose this concatenated stream and its containing streams.</para>
        /// </summary>
        /// <param name="disposing">
        /// <para>Is disposing or not, if this is true, will call dispose of all other containing streams.</para>
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This stream owns its parts: disposing it disposes every contained stream,
                // including those not yet read.
                foreach (Stream stream in m_streams) stream.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }//ReadOnlyStreamConcat
}//namespace SelmeTix
