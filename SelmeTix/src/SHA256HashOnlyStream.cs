/*
 * Write-only stream that passes every written byte to a SHA-256 hasher and keeps none of the data.
 * Code that writes to a Stream can use it to compute a digest without buffering. Reading Hash
 * after the last Write finalizes the digest; after that, further writes throw. Every other stream
 * operation, including Flush, throws NotSupportedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SelmeTix
{
    public class SHA256HashOnlyStream : Stream
    {
        /// <summary>
        /// Carries the running digest state across Write calls until Hash finalizes it.
        /// </summary>
        private SHA256Managed m_hasher = new SHA256Managed();

        /// <summary>
        /// Null until Hash is first read; once set, it marks the hasher as finalized.
        /// </summary>
        private byte[] m_hashCode;

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length
        {
            get
            {
                throw new NotSupportedException("Length is not supported.");
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException("Position is not supported.");
            }
            set
            {
                throw new NotSupportedException("Position is not supported.");
            }
        }

        /// <summary>
        /// The first read closes the computation with an empty final block and caches the result,
        /// so later reads return the same array.
        /// </summary>
        public byte[] Hash
        {
            get
            {
                if (m_hashCode == null)
                {
                    m_hasher.TransformFinalBlock(new byte[0], 0, 0);
                    m_hashCode = m_hasher.Hash;
                }
                return m_hashCode;
            }
        }

        public SHA256HashOnlyStream()
        {
            m_hasher.Initialize();
        }

        /// <summary>
        /// Throws rather than doing nothing, so a caller that flushes its target stream cannot
        /// write into this one.
        /// </summary>
        public override void Flush()
        {
            throw new NotSupportedException("Flush is not supported.");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Read is not supported.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seek is not supported.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength is not supported.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_hashCode != null)
            {
                throw new InvalidOperationException("The hash code has already been generated.");
            }
            // Passing a null output buffer means the input is only hashed, not copied anywhere;
            // TransformBlock validates offset and count.
            m_hasher.TransformBlock(buffer, offset, count, null, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_hasher.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
