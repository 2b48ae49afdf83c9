using System;
using System.IO;

namespace SelmeTix.Installation {
	/// <summary>
	/// Creates a stream that is a child of the given parent stream. The offsets 
	/// specified in this class are relative to those in the parent stream.
	/// </summary>
	public class ChildStream : Stream {
		private Stream m_parentStream;
		private long m_offset, m_length;
		private bool m_leaveOpen;

		/// <summary>
		/// Constructs a ChildStream with the given start location and length.
		/// </summary>
		public ChildStream(Stream parentStream, long startPosition, long length, bool leaveOpen) {
			this.m_parentStream = parentStream;
			this.m_offset = startPosition;
			this.m_length = length;
			this.m_leaveOpen = leaveOpen;
			// The check runs after the fields are assigned, and a null parent throws
			// NullReferenceException instead.
			if (!parentStream.CanSeek) throw new ArgumentException("You can only create child streams for parent streams that support seeking.");
		}

		public ChildStream(Stream parentStream, long startPosition, long length) : this(parentStream, startPosition, length, false) { }

		public override bool CanRead => this.m_parentStream.CanRead;

		public override bool CanSeek => this.m_parentStream.CanSeek;

		public override bool CanWrite => this.m_parentStream.CanWrite;

		public override long Length => this.m_length;

		/// <summary>
		/// Position is relative to the window start; setting it outside [0, Length] throws, but
		/// reading it is not clamped.
		/// </summary>
		public override long Position {
			get {
				return this.m_parentStream.Position - this.m_offset;
			}
			set {
				long position = value + this.m_offset;
				if(position < this.m_offset || position > this.m_offset + this.m_length) {
					throw new ArgumentOutOfRangeException("Invalid stream position.");
				}
				this.m_parentStream.Position = position;
			}
		}

		public override void Flush() {
			this.m_parentStream.Flush();
		}

		private int VerifyStreamMovement(int count) {
			long endPos = this.m_offset + this.m_length;
			if(this.m_parentStream.Position < this.m_offset) {
				this.m_parentStream.Position = this.m_offset;
			}
			if(this.m_parentStream.Position + count > endPos) {
				// Trims count so that reading or writing stops at the window end; for example,
				// with 10 bytes left, a request for 4096 becomes 10.
				count = Math.Max(0, count - (int)(this.m_parentStream.Position + count - endPos));
			}
			return count;
		}

		public override int Read(byte[] buffer, int offset, int count) {
			count = this.VerifyStreamMovement(count);
			if (count == 0) return 0;

			return this.m_parentStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin) {
			long targetLocation;
			switch (origin) {
			case SeekOrigin.Current:
				targetLocation = this.m_parentStream.Position + offset;
				break;
			case SeekOrigin.Begin:
				targetLocation = this.m_offset + offset;
				break;
			case SeekOrigin.End:
				// For End, a negative offset moves backwards from the end, as in the usual Stream
				// meaning; the result is clamped into the window.
				targetLocation = this.m_offset + this.m_length + offset;
				break;
			default:
				throw new ArgumentException("Invalid SeekOrigin value.");
			}

			targetLocation = Math.Max(this.m_offset, Math.Min(this.m_offset + this.m_length, targetLocation));
			this.m_parentStream.Position = targetLocation;
			return targetLocation - this.m_offset;
		}

		public override void SetLength(long value) {
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count) {
			count = this.VerifyStreamMovement(count);
			this.m_parentStream.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				// The parent is disposed along with this stream unless leaveOpen was set.
				if(!this.m_leaveOpen) this.m_parentStream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
