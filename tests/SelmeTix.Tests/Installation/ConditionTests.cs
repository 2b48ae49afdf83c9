/*
 * Parses condition strings and checks three things: the first error each malformed one reports,
 * how tightly numbers and negation bind, and that a reused parser starts every parse with no
 * errors. It also checks that decimals read the same under a comma-decimal culture. Parse is
 * internal so the engine tests can reuse it.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SelmeTix.Installation.Conditional;
using Xunit;

namespace SelmeTix.Tests.Installation
{
    public class ConditionTests
    {
        internal static ConditionalExpression Parse(string condition)
        {
            // The parser reads a stream, so the string goes in as UTF-8 bytes.
            return new ExpressionParser().Parse(new MemoryStream(Encoding.UTF8.GetBytes(condition)));
        }

        [Theory]
        [InlineData("$(Level) >= ", "")]
        [InlineData("($(Level) == 'a'", "Missing closing ')' parenthesis.")]
        [InlineData("$(Level) ? 1 2", "Expecting ':' but instead got '2'.")]
        [InlineData("== 1", "Unexpected token '=='. An expression must start with either a left parenthesis, a constant, or a variable.")]
        [InlineData("1 == 1 && !", "")]
        public void ReportsAMalformedCondition(string condition, string error)
        {
            ConditionalExpression expression = Parse(condition);

            Assert.False(expression.IsValidExpression);
            // An empty expected message passes when Errors is empty or its first message is empty.
            Assert.Equal(error, expression.Errors.Select(e => e.Message).FirstOrDefault() ?? "");
        }

        [Theory]
        [InlineData("(2>1)", true)]
        [InlineData("!0 && 0", false)]
        public void BindsNumbersAndNegationTightly(string condition, bool expected)
        {
            // Negation binds to 0 alone: (!0) && 0 is false, whereas !(0 && 0) would be true.
            ConditionalExpression expression = Parse(condition);

            Assert.True(expression.IsValidExpression, string.Join("\n", expression.Errors.Select(e => e.Message)));
            Assert.Equal(expected, expression.Execute(null));
        }

        [Fact]
        public void AReusedParserForgetsTheErrorsOfAnEarlierCondition()
        {
            var parser = new ExpressionParser();
            Assert.False(parser.Parse(new MemoryStream(Encoding.UTF8.GetBytes("== 1"))).IsValidExpression);

            ConditionalExpression expression = parser.Parse(new MemoryStream(Encoding.UTF8.GetBytes("1 == 1")));

            Assert.Empty(expression.Errors);
            Assert.True(expression.Execute(null));
        }

        [Fact]
        public void ReadsADotDecimalUnderACommaDecimalCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma. 3 < 2.5 is false only when 2.5 is read with a
            // dot separator, and the finally block restores the thread's culture for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.False(Parse("3 < 2.5").Execute(null));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
