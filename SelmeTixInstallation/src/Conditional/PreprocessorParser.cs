/*
 * ParsingError records the message, the starting column and the raw text of one parse problem.
 * Token carries a token ID, its column, the raw source text and a separate value. Their properties
 * are assigned only in the constructors.
 */
namespace SelmeTix.Installation.Conditional
{
    public class ParsingError
    {
        public int ColumnStart { get; private set; }
        public string Message { get; private set; }
        public string RawText { get; private set; }

        public ParsingError(string message, int columnStart, string rawText)
        {
            Message = message;
            ColumnStart = columnStart;
            RawText = rawText;
        }
    }

    public class Token
    {
        public int Column { get; private set; }
        public TokenID ID { get; private set; }
        public string RawValue { get; private set; }
        public string Value { get; private set; }

        public Token(TokenID id, int column, string rawValue, string value)
        {
            ID = id;
            Column = column;
            RawValue = rawValue;
            Value = value;
        }

        public override string ToString()
        {
            // Prints the ID in parentheses, followed by the raw text.
            return $"({ID}) {RawValue}";
        }
    }
}
