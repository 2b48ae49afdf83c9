using System.IO;
using System.Linq;
using System.Text;
using Moq;
using SelmeTix.Installation;
using SelmeTix.Installation.Conditional;
using Xunit;

namespace SelmeTix.Tests.Installation
{
    public class ConditionTests
    {
        private delegate bool TryGetValue(string id, out string value);

        private static ConditionalExpression Parse(string condition)
        {
            return new ExpressionParser().Parse(new MemoryStream(Encoding.UTF8.GetBytes(condition)));
        }

        /// <summary>
        /// An engine whose variables are processed by the engine's own parser, as the installation
        /// engine does.
        /// </summary>
        private static IInstallationEngine Engine()
        {
            var variables = new EngineVariableDictionary
            {
                { "Level", new InstallationVariable("Level", "$(BaseLevel)") },
                { "BaseLevel", new InstallationVariable("BaseLevel", "3") },
                { "Name", new InstallationVariable("Name", "Sample") },
                { "Hive", new InstallationVariable("Hive", "CurrentUser") },
            };
            var parser = new VariableStringParser(variables);
            var engine = new Mock<IInstallationEngine>();
            string unused;
            engine.Setup(e => e.TryGetProcessedVariableValue(It.IsAny<string>(), out unused))
                .Returns(new TryGetValue((string id, out string value) =>
                {
                    value = null;
                    return variables.TryGetValue(id, out IReadOnlyInstallationVariable v) && parser.TryParse(id, v.Value, '$', out value, null);
                }));
            return engine.Object;
        }

        [Theory]
        [InlineData("$(Level) >= 3", true)]
        [InlineData("$(Level) < 2.5", false)]
        [InlineData("$(Name) == 'Sample' && $(Hive) == 'CurrentUser'", true)]
        [InlineData("$(Name) ~== 'SAMPLE' && !($(Hive) == 'Machine')", true)]
        [InlineData("$(Name) == 'Other' || $(Level) != 3", false)]
        [InlineData("$(Level) > 5 ? 1 : $(Name) == 'Sample'", true)]
        [InlineData("$(Level) > 5 ? 1 : 0", false)]
        public void EvaluatesAConditionAgainstTheEngineVariables(string condition, bool expected)
        {
            ConditionalExpression expression = Parse(condition);

            Assert.True(expression.IsValidExpression, string.Join("\n", expression.Errors.Select(e => e.Message)));
            Assert.Equal(expected, expression.Execute(Engine()));
        }

        [Theory]
        [InlineData("$(Level) >= ", "")]
        [InlineData("($(Level) == 'a'", "Missing closing ')' parenthesis.")]
        [InlineData("$(Level) ? 1 2", "Expecting ':' but instead got '2'.")]
        [InlineData("== 1", "Unexpected token '=='. An expression must start with either a left parenthesis, a constant, or a variable.")]
        public void ReportsAMalformedCondition(string condition, string error)
        {
            ConditionalExpression expression = Parse(condition);

            Assert.False(expression.IsValidExpression);
            Assert.Equal(error, expression.Errors.Select(e => e.Message).FirstOrDefault() ?? "");
        }
    }
}
