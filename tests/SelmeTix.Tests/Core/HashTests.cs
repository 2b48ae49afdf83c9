/*
 * Tests SHA256Hash creation from bytes, from streams and from the write-only hashing stream. It
 * covers hex parsing in either case, equality and hash codes, byte order and binary round trips.
 * It also checks that TryParse and the constructor both refuse malformed hex.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace SelmeTix.Tests
{
    public class HashTests
    {
        /// <summary>
        /// The lowercase hex digest the tests expect for the ASCII bytes of "abc".
        /// </summary>
        private const string AbcHex = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

        [Fact]
        public void Sha256OfBytesAndStreamsParsesAndPrints()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            SHA256Hash fromBytes = SHA256Hash.Create(abc);
            Assert.Equal(AbcHex, fromBytes.ToString());
            Assert.Equal(fromBytes, SHA256Hash.Create(new MemoryStream(abc)));

            using (var sink = new SHA256HashOnlyStream())
            {
                sink.Write(abc, 0, 1);
                // Writing in two pieces must give the same digest as hashing all three bytes at
                // once.
                sink.Write(abc, 1, 2);
                Assert.Equal(fromBytes, new SHA256Hash(sink.Hash));
                // Reading Hash returns the same array each time and ends the stream's input, so a
                // later write throws.
                Assert.Same(sink.Hash, sink.Hash);
                Assert.Throws<InvalidOperationException>(() => sink.Write(abc, 0, 1));
            }

            var parsed = new SHA256Hash(AbcHex.ToUpperInvariant());
            Assert.Equal(fromBytes, parsed);
            Assert.Equal(fromBytes.GetHashCode(), parsed.GetHashCode());
            Assert.True(SHA256Hash.TryParse(AbcHex, out SHA256Hash tried));
            Assert.Equal(fromBytes.ToByteArray(), tried.ToByteArray());
            // The first byte equals the first two hex digits, so the bytes keep text order.
            Assert.Equal(0xba, tried.ToByteArray()[0]);

            var ms = new MemoryStream();
            parsed.Serialize(new BinaryWriter(ms));
            // Serialize writes only the 32 raw bytes, with no length or header.
            Assert.Equal(fromBytes.ToByteArray(), ms.ToArray());
            ms.Position = 0;
            Assert.Equal(fromBytes, SHA256Hash.Deserialize(new BinaryReader(ms)));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("ba7816bf")]
        [InlineData("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015aX")]
        [InlineData("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015 d")]
        [InlineData("ga7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
        public void BadHexIsRefused(string hex)
        {
            Assert.False(SHA256Hash.TryParse(hex, out SHA256Hash hash));
            Assert.Null(hash);
            Assert.ThrowsAny<ArgumentException>(() => new SHA256Hash(hex));
        }
    }
}
