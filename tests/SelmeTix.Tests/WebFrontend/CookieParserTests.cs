/*
 * Checks that CookieParser reads a comma-joined Set-Cookie header one cookie per Get call, and
 * that the ToCacheString text of a parsed cookie parses back to the same expiry and the same
 * domain rules.
 */
using System;
using System.Net;
using SelmeTix.WebFrontend;
using Xunit;

namespace SelmeTix.Tests.WebFrontend
{
    public class CookieParserTests
    {
        [Fact]
        public void ParsesSetCookieHeaders()
        {
            // The comma inside the expires date must not split cookies, while the comma after
            // HttpOnly must; Secure and HttpOnly are flags with no value.
            var parser = new CookieParser("id=\"a b\"; expires=Wed, 09 Jun 2021 10:18:14 GMT; Domain=.example.org; Path=/app; Secure; HttpOnly, session=42; Max-Age=3600; path=/");

            Cookie id = parser.Get();
            Assert.Equal("id", id.Name);
            Assert.Equal("\"a b\"", id.Value);
            Assert.Equal(new DateTime(2021, 6, 9, 10, 18, 14, DateTimeKind.Utc), id.Expires.ToUniversalTime());
            Assert.Equal(".example.org", id.Domain);
            Assert.Equal("/app", id.Path);
            Assert.True(id.Secure);
            Assert.True(id.HttpOnly);

            Cookie session = parser.Get();
            Assert.Equal("session", session.Name);
            // Max-Age 3600 becomes an Expires about an hour from now in local time; the 10 second
            // margin each way absorbs the time between parsing and this check.
            Assert.InRange(session.Expires, DateTime.Now.AddSeconds(3590), DateTime.Now.AddSeconds(3610));
            Assert.False(session.Secure);
            // With both cookies read, Get returns null.
            Assert.Null(parser.Get());
        }

        [Fact]
        public void ExtensionsWriteWhatTheParserReads()
        {
            Cookie id = new CookieParser("id=1; expires=Wed, 09 Jun 2021 10:18:14 GMT; Domain=.example.org; Path=/app; Secure; HttpOnly").Get();

            // Attributes come out in a fixed order, with the date in its dashed form rather than
            // the form that was read.
            Assert.Equal("id=1; Domain=.example.org; Expires=Wed, 09-Jun-2021 10:18:14 GMT; Path=/app; Secure; HttpOnly", id.ToCacheString());
            Cookie again = new CookieParser(id.Clone().ToCacheString()).Get();
            Assert.Equal(id.Expires, again.Expires);
            Assert.True(again.MatchesDomain(new Uri("http://www.example.org/")));
            Assert.False(again.MatchesDomain(new Uri("http://badexample.org/")));
        }
    }
}
