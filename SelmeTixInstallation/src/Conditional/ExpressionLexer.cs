using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// Performs lexical analysis on a stream containing a conditional expression
	/// and allows code to retrieve tokens from that expression in sequence.
	/// </summary>
	public class ExpressionLexer : System.IDisposable, System.Collections.Generic.IEnumerable<Token>
	{
		private StreamReader m_rdr;
		/// <summary>
		/// This counts characters read from the stream. It goes back by one for each character put
		/// back, so a token's column is the count before its first character is read.
		/// </summary>
		private int m_column;
		private Stack<Token> m_tokenStack = new Stack<Token>();
		/// <summary>
		/// This holds characters that were read ahead and pushed back. At most one character is
		/// pending at a time in the shown paths.
		/// </summary>
		private Stack<int> m_charStack = new Stack<int>(1);
		/// <summary>
		/// Raw text of the current token, exactly as written, including quotes, escapes and "$("
		/// ... ")".
		/// </summary>
		private StringBuilder m_rawBldr = new StringBuilder();
		/// <summary>
		/// Processed value of a string or variable token, with quotes and escapes removed.
		/// </summary>
		private StringBuilder m_valBldr = new StringBuilder();
		private List<ParsingError> m_errors = new List<ParsingError>();
		
		/// <summary>
		/// List of possible lexing/parsing errors found in the provided stream.
		/// Is empty if no errors have been found.
		/// </summary>
		public IReadOnlyList<ParsingError> Errors
		{
			get { return m_errors; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionLexer"/> class.
		/// </summary>
		public ExpressionLexer() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionLexer"/> class.
		/// </summary>
		/// <param name="strm">Input stream containing an expression.</param>
		public ExpressionLexer(Stream strm)
		{
			m_rdr = new StreamReader(strm);
		}
		
		/// <summary>
		/// Resets the lexer, cancels any lexing operations being performed.
		/// </summary>
		/// <param name="strm">The new input stream to use.</param>
		public void Reset(Stream strm)
		{
			if (m_rdr != null) {
				m_rdr.Dispose();
			}
			// All state is cleared along with the reader, so that no leftover lookahead, errors or
			// column count carries into the new input.
			m_rdr = new StreamReader(strm);
			m_tokenStack.Clear();
			m_charStack.Clear();
			m_rawBldr.Clear();
			m_valBldr.Clear();
			m_errors.Clear();
			// Columns restart at zero for each new stream.
			m_column = 0;
		}
		
		/// <summary>
		/// Gets the next token from the expression. The first call will
		/// return the first token. Each subsequent call will return
		/// the next token in the sequence.
		/// </summary>
		/// <returns>The next token in the stream. Will return
		/// tokens from the PeeKNextToken() call before returning
		/// new tokens. The end of the stream is determined by the
		/// last token from this call has an ID of TokenID.EoF.</returns>
		public Token GetNextToken()
		{
			if (m_tokenStack.Count > 0) {
				Token nextToken = m_tokenStack.Peek();
				// EoF is never popped, so once the end has been peeked every later GetNextToken
				// call keeps returning it.
				if (nextToken.ID == TokenID.EoF) {
					return nextToken;
				}
				return m_tokenStack.Pop();
			}
			return ParseTokenFromStream();
		}
		
		/// <summary>
		/// This method retrieves the next token from the expression,
		/// but doesn't consume the token. So, the next call to GetNextToken
		/// will return the token retrieved from this method. Continual calls
		/// to this method will have no meaningful effect.
		/// </summary>
		/// <returns>The next token in the stream. If the next call to GetNextToken
		/// wasn't called before calling this method, then the same token will
		/// be returned by both methods until the GetNextToken() is called, in which
		/// return that next token.</returns>
		public Token PeekNextToken()
		{
			if (m_tokenStack.Count > 0) {
				return m_tokenStack.Peek();
			}
			// This is one token of lookahead. The peeked token is stored and handed back by the
			// next GetNextToken call.
			m_tokenStack.Push(ParseTokenFromStream());
			return m_tokenStack.Peek();
		}
		
		/// <summary>
		/// This method parses the next token from the stream and returns it.
		/// </summary>
		private Token ParseTokenFromStream()
		{
			if (m_rdr == null) {
				throw new InvalidOperationException("No input stream.");
			}

			// Reading past the end does not fail. Every call made after the end of the stream
			// returns a fresh EoF token.
			if (m_charStack.Count == 0 && m_rdr.EndOfStream) {
				return new Token(TokenID.EoF, m_column, "", "");
			}
			
			int ch;
			int startColumn;
			
			// parse the next expression element
			m_rawBldr.Length = 0;
			startColumn = m_column;
			ch = ReadChar();
			AppendRawChar(ch);
			// This only starts a number. ParseNumberToken reads the remaining digits, so a leading
			// '-' or '.' is not part of a number and falls through to the error case.
			if (char.IsNumber((char)ch)) {
				return ParseNumberToken(startColumn);
			}
			if (char.IsWhiteSpace((char)ch)) {
				return ParseWhiteSpace(startColumn);
			}
			if (ch == '\'' || ch == '\"') {
				return ParseString(ch, startColumn);
			}
			switch (ch)
			{
				case '$' : return ParseIdentifier(startColumn);
				case '>' : return ReadTokenWithEqualTail(startColumn, TokenID.GreaterThan, TokenID.GreaterThanEqual);
				case '<' : return ReadTokenWithEqualTail(startColumn, TokenID.LessThan, TokenID.LessThanEqual);
				// A single '=' is an error token, because only "==" is an operator.
				case '=' : return ReadTokenWithEqualTail(startColumn, TokenID.Error, TokenID.EqualTo);
				case '!' : return ReadTokenWithEqualTail(startColumn, TokenID.Not, TokenID.NotEqualTo);
				case '~' : return ParseCaseInsensitive(startColumn);
				// A single '&' or '|' is an error token, because only "&&" and "||" are operators.
				case '&' : return ReadTokenWithTail(startColumn, TokenID.Error, TokenID.LogicalAnd, '&');
				case '|' : return ReadTokenWithTail(startColumn, TokenID.Error, TokenID.LogicalOr, '|');
				case '(' : return new Token(TokenID.LeftParenthesis, startColumn, "(", "(");
				case ')' : return new Token(TokenID.RightParenthesis, startColumn, ")", ")");
				case '?' : return new Token(TokenID.QuestionMark, startColumn, "?", "?");
				// ':' carries the SemiColon id, which is the id the parser checks for in the
				// ternary form.
				case ':' : return new Token(TokenID.SemiColon, startColumn, ":", ":");
				default :
					{
						string value = m_rawBldr.ToString();
						return new Token(TokenID.Error, startColumn, value, value);
					}
			}
		}
		
		/// <summary>
		/// Parses a case-insensitive comparison operator token.
		/// </summary>
		/// <param name="startColumn">Column in the stream that the token started at.</param>
		private Token ParseCaseInsensitive(int startColumn)
		{
			int ch = ReadChar();
			AppendRawChar(ch);
			switch (ch) {
				case '>' : return ReadTokenWithEqualTail(startColumn, TokenID.GreaterThanCaseInsensitive, TokenID.GreaterThanEqualCaseInsensitive);
				case '<' : return ReadTokenWithEqualTail(startColumn, TokenID.LessThanCaseInsensitive, TokenID.LessThanEqualCaseInsensitive);
				case '=' : return ReadTokenWithEqualTail(startColumn, TokenID.Error, TokenID.EqualToCaseInsensitive);
				case '!' : return ReadTokenWithEqualTail(startColumn, TokenID.Error, TokenID.NotEqualToCaseInsensitive);
				default : 
					// When '~' is not followed by a comparison, the next character is pushed back
					// and only the '~' becomes the error token.
					PutChar(ch);
					return new Token(TokenID.Error, startColumn, "~", "~");
			}
		}
		
		/// <summary>
		/// This method first checks if the next character in the stream is the equal sign (=). If it is, it returns a TokenID from idWithEqual. If its
		/// not an equal sign, it returns a TokenID from idWithoutEqual. This function is used to determine the various equality operator token types, i.e. "==",
		/// or ">=", or "<=", etc.
		/// </summary>
		/// <param name="startColumn">Column in the stream that the token started at.</param>
		/// <param name="idWithoutEqual">TokenID to return if its just one character, i.e. '>'</param>
		/// <param name="idWithEqual">TokenId to return if its '=' after the first character, i.e. '>='</param>
		/// <returns>Either idWithoutEqual or idWithEqual Tokens.</returns>
		private Token ReadTokenWithEqualTail(int startColumn, TokenID idWithoutEqual, TokenID idWithEqual)
		{
			return ReadTokenWithTail(startColumn, idWithoutEqual, idWithEqual, '=');
		}
		
		/// <summary>
		/// Attempts to read a token character sequence followed by a tail character, i.e. '>' followed by '=', or '&' followed by '&'.
		/// </summary>
		/// <param name="startColumn">Column in the stream that the token started at.</param>
		/// <param name="idWithoutTail">TokenID without the tail character, i.e. TokenID.GreaterThan for '>'.</param>
		/// <param name="idWithTail">TokenID with the tail character, i.e. TokenID.GreaterThanEqual for ">=".</param>
		/// <param name="tailChar">Character that follows the initial input sequence.</param>
		private Token ReadTokenWithTail(int startColumn, TokenID idWithoutTail, TokenID idWithTail, int tailChar)
		{
			int ch = ReadChar();
			if (ch == tailChar) {
				AppendRawChar(ch);
				string value = m_rawBldr.ToString();
				return new Token(idWithTail, startColumn, value, value);
			}
			// When the tail character does not match, it is pushed back so that it starts the next
			// token. PutChar ignores -1, which leaves the end of the stream intact.
			PutChar(ch);
			string noTailValue = m_rawBldr.ToString();
			return new Token(idWithoutTail, startColumn, noTailValue, noTailValue);
		}

		/// <summary>
		/// Parses a string. Strings must be enclosed inside single or double quotes (i.e. 'string' or "string")
		/// </summary>
		/// <param name="strType">Character that denotes the string type</param>
		/// <param name="startColumn">Column that the string starts at, not including string type indicator.</param>
		/// <returns>String token.</returns>
		private Token ParseString(int strType, int startColumn)
		{
			// The raw text already holds the opening quote, and the value excludes it. For
			// example, 'a\tb' gives the raw text 'a\tb' and the value a<TAB>b.
			m_valBldr.Length = 0;
			bool escapeChar = false;
			
			while (!m_rdr.EndOfStream) {
				int ch = ReadChar();
				if (escapeChar) {
					escapeChar = false;
					AppendValChar(ToEscapeSequence(ch));
					AppendRawChar(ch);
				}
				else {
					// Only the same kind of quote that opened the string closes it, so the other
					// kind can appear inside without an escape.
					if (ch == strType) {
						AppendRawChar(ch);
						return new Token(TokenID.String, startColumn, m_rawBldr.ToString(), m_valBldr.ToString());
					}
					if (ch == '\\') {
						escapeChar = true;
						AppendRawChar(ch);
					}
					else {
						AppendRawChar(ch);
						AppendValChar(ch);
					}
				}
			}
			
			// If the stream ends before the closing quote, the partial raw text is returned as an
			// error token.
			string value = m_rawBldr.ToString();
			return new Token(TokenID.Error, startColumn, value, value);
		}
		
		/// <summary>
		/// Converts the next character in the stream to an escape sequence.
		/// </summary>
		/// <param name="ch">last read character.</param>
		/// <returns>Correct representation of \ followed by <paramref name="ch"/>.</returns>
		private int ToEscapeSequence(int ch)
		{
			switch (ch)
			{
				case 'a' : return '\a';
				case 'b' : return '\b';
				case 'f' : return '\f';
				case 'n' : return '\n';
				case 'r' : return '\r';
				case 't' : return '\t';
				case 'v' : return '\v';
				case '\'' : return '\'';
				case '\"' : return '\"';
				case '\\' : return '\\';
				default :
					// The column is m_column - 2 because the backslash and the escaped character
					// have both been read. An unknown escape is still kept as the literal
					// character.
					m_errors.Add(new ParsingError("Unrecognized escape sequence: " + ""
						+ "\\" + (char)ch, m_column - 2, "\\" + (char)ch));
					return ch;
			}
		}
		
		/// <summary>
		/// Appends a character to the raw value buffer.
		/// </summary>
		/// <param name="ch">Character to append.</param>
		private void AppendRawChar(int ch)
		{
			m_rawBldr.Append((char)ch);
		}
		
		/// <summary>
		/// Appends a character to the token value buffer.
		/// </summary>
		/// <param name="ch">Character to append.</param>
		private void AppendValChar(int ch)
		{
			m_valBldr.Append((char)ch);
		}
		
		/// <summary>
		/// Reads all of the white space following the first white space character in the stream.
		/// </summary>
		/// <param name="startColumn">Starting column.</param>
		/// <returns>White space token.</returns>
		private Token ParseWhiteSpace(int startColumn)
		{
			while (!m_rdr.EndOfStream) {
				int ch = ReadChar();
				if (char.IsWhiteSpace((char)ch)) {
					AppendRawChar(ch);
				}
				else {
					PutChar(ch);
					break;
				}
			}
			string value = m_rawBldr.ToString();
			return new Token(TokenID.WhiteSpace, startColumn, value, value);
		}
		
		/// <summary>
		/// Parses a variable identifier token. Reads until it can match up an ending ')' character.
		/// Returns TokenID.Error if the parser can't find a matching closing ')' character.
		/// </summary>
		/// <param name="startColumn">Starting column.</param>
		/// <returns>And identifier token is its closed, otherwise it returns a TokenID.Error token.</returns>
		private Token ParseIdentifier(int startColumn)
		{
			int ch = ReadChar();
			// A variable must be written as "$(name)". A '$' on its own is an error token, and the
			// character that follows it is put back.
			if (ch != '(') {
				PutChar(ch);
				string value = m_rawBldr.ToString();
				return new Token(TokenID.Error, startColumn, value, value);
			}
			AppendRawChar(ch);
			m_valBldr.Length = 0;
			while (!m_rdr.EndOfStream) {
				ch = ReadChar();
				AppendRawChar(ch);
				// The name ends at the first ')', so a variable name cannot contain ')'. There is
				// no escaping inside a name.
				if (ch == ')') {
					return new Token(TokenID.Variable, startColumn, m_rawBldr.ToString(), m_valBldr.ToString());
				}
				AppendValChar(ch);
			}
			string errorValue = m_rawBldr.ToString();
			return new Token(TokenID.Error, startColumn, errorValue, errorValue);
		}
		
		/// <summary>
		/// Reads a character from the stream. It removes the
		/// character from the stream.
		/// </summary>
		private int ReadChar()
		{
			// The column advances even when the character comes from the push-back stack, and
			// PutChar undoes this for each character put back.
			++m_column;
			if (m_charStack.Count > 0) {
				return m_charStack.Pop();
			}
			return m_rdr.Read();
		}
		
		/// <summary>
		/// Puts the character <paramref name="ch"/> back to the stream.
		/// </summary>
		/// <param name="ch">Character to put back.</param>
		private void PutChar(int ch)
		{
			// End of stream (-1) is never pushed back, so the column is not moved back for it
			// either.
			if (ch != -1) {
				--m_column;
				m_charStack.Push(ch);
			}
		}
		
		/// <summary>
		/// Parses all of the characters in the stream in order to determine
		/// what kind of number this token has.
		/// </summary>
		/// <param name="startColumn">Starting column.</param>
		private Token ParseNumberToken(int startColumn)
		{
			bool floatMarker = false;
			while (!m_rdr.EndOfStream) {
				int ch = ReadChar();
				if (char.IsDigit((char)ch)) {
					AppendRawChar(ch);
				}
				else if (ch == '.') {
					// A second '.' ends the number as an error token, and that '.' is put back.
					// For example, "1.2.3" yields the error token "1.2".
					if (floatMarker) {
						PutChar(ch);
						string wrongValue = m_rawBldr.ToString();
						return new Token(TokenID.Error, startColumn, wrongValue, wrongValue);
					}
					AppendRawChar(ch);
					floatMarker = true;
				}
				else if (char.IsWhiteSpace((char)ch) || ")<>=!~&|?:".IndexOf((char)ch) >= 0) {
					// White space, a closing parenthesis or the start of an operator ends the
					// number and begins the next token, so "(1)" lexes as "( 1 )" does.
					PutChar(ch);
					break;
				}
				else {
					PutChar(ch);
					string errorValue = m_rawBldr.ToString();
					return new Token(TokenID.Error, startColumn, errorValue, errorValue);
				}
			}
			
			string value = m_rawBldr.ToString();
			// A trailing '.' still makes the token a Double. For example, "5." gives a Double whose
			// raw text is "5.".
			return new Token((floatMarker) ? TokenID.Double : TokenID.Integer, startColumn, value, value);
		}
		
		/// <summary>
		/// Disposes the underlying stream, if any.
		/// </summary>
		public void Dispose()
		{
			if (m_rdr != null) {
				m_rdr.Dispose();
			}
		}
		
		/// <summary>
		/// Gets an enumerator for this type. Can be used with the 'foreach' statement.
		/// </summary>
		public IEnumerator<Token> GetEnumerator()
		{
			Token tok;
			do {
				tok = GetNextToken();
				// The EoF token is yielded before the loop stops, so an enumeration always ends
				// with exactly one EoF.
				yield return tok;
			} while (tok.ID != TokenID.EoF);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
