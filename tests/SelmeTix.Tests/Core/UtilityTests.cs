/*
 * Tests small utility types: a read-only stream that chains other streams, dynamic access to XML,
 * and currency lookups. It also covers atomic values written in a task and read after awaiting it,
 * and a marshaler that turns string arrays into native UTF-8 arrays and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SelmeTix.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ConcatenatedStreamsReadAsOne()
        {
            var first = new MemoryStream(new byte[] { 1, 2, 3 });
            var empty = new MemoryStream();
            var last = new MemoryStream(new byte[] { 4, 5 });
            using (var all = new ReadOnlyStreamConcat(first, empty, last))
            {
                var buffer = new byte[8];
                // Reads bytes 1 and 2 into buffer positions 1 and 2.
                Assert.Equal(2, all.Read(buffer, 1, 2));
                // Asks for 5 but gets 3: the last byte of the first stream, nothing from the empty
                // one and both bytes of the last, so one read spans streams.
                Assert.Equal(3, all.Read(buffer, 3, 5));
                Assert.Equal(0, all.Read(buffer, 0, 8));
                Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 0, 0 }, buffer);
                Assert.Equal(5, all.Position);
            }
            // Disposing the concatenation also disposes the streams it holds.
            Assert.False(last.CanRead);
            // At least one stream is required.
            Assert.Throws<ArgumentException>(() => new ReadOnlyStreamConcat());
        }

        [Fact]
        public void DynamicXmlReadsAttributesChildrenAndLists()
        {
            dynamic doc = DynamicXml.Parse(
                "<root id='7'><name>box</name><id>ignored</id><item>a</item><item>b</item><child><n>1</n></child></root>");
            // The attribute id wins over the child element with the same name.
            Assert.Equal("7", doc.id);
            Assert.Equal("box", doc.name);
            Assert.Equal("1", doc.child.n);
            // Repeated elements come back as a list, and an absent name gives null.
            List<DynamicXml> items = doc.item;
            Assert.Equal(2, items.Count);
            Assert.Null(doc.missing);
        }

        [Fact]
        public void CurrencyLooksUpSymbolsAndRegions()
        {
            Assert.Equal("$", Currency.GetCurrencySymbol("USD"));
            // Lookups ignore case, so "eur" and "jpy" are accepted in lowercase.
            Assert.Contains(Currency.GetRegionsForIsoCode("eur"), r => r.TwoLetterISORegionName == "DE");
            Assert.True(Currency.IsValidIsoCode("jpy"));
            Assert.False(Currency.IsValidIsoCode("XQZ"));
            // Unknown codes, codes of the wrong length and null all return false instead of
            // throwing.
            Assert.False(Currency.IsValidIsoCode("US"));
            Assert.False(Currency.IsValidIsoCode(null));
        }

        [Theory]
        [InlineData(null, typeof(ArgumentNullException))]
        [InlineData("USDX", typeof(FormatException))]
        [InlineData("XQZ", typeof(ArgumentException))]
        public void CurrencyRefusesBadCodes(string code, Type error)
        {
            // GetRegionsForIsoCode throws where IsValidIsoCode only returns false: null, a wrong
            // length and an unknown code each get their own exception type.
            Assert.Throws(error, () => Currency.GetRegionsForIsoCode(code));
        }

        [Fact]
        public async Task AtomicValuesAreSeenAcrossThreads()
        {
            var count = new AtomicInt(5);
            var done = new AtomicBool();
            // Both writes happen on another thread and are read here after the await.
            await Task.Run(() => { count.Value = 42; done.Value = true; });
            Assert.True(done.Value);
            Assert.Equal(42, count.Value);
            done.Value = false;
            Assert.False(done.Value);
        }

        [Fact]
        public void Utf8StringArraysSurviveTheNativeRoundTrip()
        {
            // The array includes an empty string and a null entry, and both must come back
            // unchanged.
            string[] strings = { "plain", "ünïcødé 日本", "", null };
            IntPtr native = UTF8StringArrayMarshaler.CreateNativeArray(strings);
            try
            {
                Assert.Equal(strings, UTF8StringArrayMarshaler.CreateManagedArray(native, strings.Length));
                // A non-null pointer with a count of 0 is refused, and a negative count is out of
                // range.
                Assert.Throws<ArgumentException>(() => UTF8StringArrayMarshaler.CreateManagedArray(native, 0));
                Assert.Throws<ArgumentOutOfRangeException>(() => UTF8StringArrayMarshaler.CreateManagedArray(native, -1));
            }
            finally
            {
                // The native array is freed with the count it was created with, even when an
                // assertion has failed.
                UTF8StringArrayMarshaler.FreeNativeArray(native, strings.Length);
            }
            // An empty array has no native form, and a null pointer with count 0 maps back to
            // null.
            Assert.Equal(IntPtr.Zero, UTF8StringArrayMarshaler.CreateNativeArray(new string[0]));
            Assert.Null(UTF8StringArrayMarshaler.CreateManagedArray(IntPtr.Zero, 0));
        }
    }
}
