using System;
using System.Collections.Generic;
using System.IO;

namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// Parses an expression provided via a Stream.
	/// </summary>
	public class ExpressionParser : IDisposable
	{
		/// <summary>
		/// Errors of the current parse. Each Parse call starts a new list and hands it to the
		/// ConditionalExpression it creates.
		/// </summary>
		private List<ParsingError> m_errors;
		/// <summary>
		/// One lexer is reused for every Parse call, and Reset disposes the reader left from the
		/// previous stream.
		/// </summary>
		private ExpressionLexer m_lexer = new ExpressionLexer();
		
		/// <summary>
		/// Parses a stream containing an expression. Use the Errors property to determine if there
		/// was an issue when parsing.
		/// </summary>
		/// <param name="stream">Stream containing an expression to parse.</param>
		/// <returns>A new object that represented the expression passed into the stream.</returns>
		public ConditionalExpression Parse(Stream stream)
		{
			m_lexer.Reset(stream);
			m_errors = new List<ParsingError>();
			// The lexer's own Errors, such as bad escapes, are not merged into this list.
			return new ConditionalExpression(ParseExpression(), m_errors);
		}
		
		/// <summary>
		/// 'expression'.
		/// </summary>
		/// <returns>ASTNode, might be null.</returns>
		private ASTNode ParseExpression()
		{
			return ParseTernary();
		}
		
		/// <summary>
		/// trinary production.  expression logical_or expression ? expression : expression
		/// </summary>
		/// <returns>ASTNode, might be null.</returns>
		private ASTNode ParseTernary()
		{
			// A null result stops the parse at once. Callers further up also pass null along
			// without recording a further error.
			ASTNode condition = ParseLogicalOr();
			if (condition == null) {
				return null;
			}

			Token nextToken = PeekTokenSkipWhiteSpace();
			if (nextToken.ID == TokenID.QuestionMark) {
				ReadTokenSkipWhiteSpace();
				// Both branches are parsed as full expressions, so a nested ternary after '?' or
				// ':' groups to the right.
				ASTNode trueExpression = ParseExpression();
				if (trueExpression == null) {
					return null;
				}
				Token semicolonToken = ReadTokenSkipWhiteSpace();
				if (semicolonToken.ID != TokenID.SemiColon) {
					m_errors.Add(new ParsingError($"Expecting ':' but instead got '{semicolonToken.RawValue}'.", semicolonToken.Column, semicolonToken.RawValue));
					return null;
				}
				ASTNode falseExpression = ParseExpression();
				if (falseExpression == null) {
					return null;
				}
				return new ASTTernaryNode(ASTNodeID.Ternary, new Token[] {nextToken, semicolonToken}, condition, trueExpression, falseExpression);
			}
			return condition;
		}
		
		/// <summary>
		/// 'logical_and { || 'logical_and }'.
		/// </summary>
		private ASTNode ParseLogicalOr()
		{
			ASTNode left = ParseLogicalAnd();
			if (left == null) {
				return null;
			}
			
			for (Token token = PeekTokenSkipWhiteSpace(); token.ID == TokenID.LogicalOr; token = PeekTokenSkipWhiteSpace()) {
				ReadTokenSkipWhiteSpace();
				ASTNode right = ParseLogicalAnd();
				if (right == null) {
					return null;
				}
				left = new ASTBinaryNode(BinaryTokenIDToNodeID(token.ID), token, left, right);
			}
			return left;
		}
		
		/// <summary>
		/// 'equal_to { && 'equal_to }'.
		/// </summary>
		private ASTNode ParseLogicalAnd()
		{
			ASTNode left = ParseEqualTo();
			if (left == null) {
				return null;
			}
			
			for (Token token = PeekTokenSkipWhiteSpace(); token.ID == TokenID.LogicalAnd; token = PeekTokenSkipWhiteSpace()) {
				ReadTokenSkipWhiteSpace();
				ASTNode right = ParseEqualTo();
				if (right == null) {
					return null;
				}
				left = new ASTBinaryNode(BinaryTokenIDToNodeID(token.ID), token, left, right);
			}
			return left;
		}
		
		/// <summary>
		/// 'less_or_greater_than {(== | ~== | != | ~!=) 'less_or_greater_than }'
		/// </summary>
		private ASTNode ParseEqualTo()
		{
			ASTNode left = ParseLessOrGreaterThan();
			if (left == null) {
				return null;
			}
			
			for (Token token = PeekTokenSkipWhiteSpace(); IsTokenEqualTo(token); token = PeekTokenSkipWhiteSpace()) {
				ReadTokenSkipWhiteSpace();
				ASTNode right = ParseLessOrGreaterThan();
				if (right == null) {
					return null;
				}
				left = new ASTBinaryNode(BinaryTokenIDToNodeID(token.ID), token, left, right);
			}
			return left;
		}
		
		/// <summary>
		/// 'unary_not {( < | <= | > | >= ) 'unary_not }'
		/// </summary>
		private ASTNode ParseLessOrGreaterThan()
		{
			ASTNode left = ParseUnaryNot();
			if (left == null) {
				return null;
			}
			
			for (Token token = PeekTokenSkipWhiteSpace(); IsTokenLessOrGreaterThan(token); token = PeekTokenSkipWhiteSpace()) {
				ReadTokenSkipWhiteSpace();
				ASTNode right = ParseUnaryNot();
				if (right == null) {
					return null;
				}
				left = new ASTBinaryNode(BinaryTokenIDToNodeID(token.ID), token, left, right);
			}
			return left;
		}
		
		/// <summary>
		/// factor | !unary_not
		/// </summary>
		private ASTNode ParseUnaryNot()
		{
			Token token = PeekTokenSkipWhiteSpace();
			// Hitting the end of input here returns null without recording an error, which is how
			// an empty or truncated expression surfaces.
			if (token.ID == TokenID.EoF) {
				return null;
			}
			if (token.ID == TokenID.Not) {
				ReadTokenSkipWhiteSpace();
				// '!' binds tighter than any comparison. For example, !a == b parses as (!a) == b.
				ASTNode operand = ParseUnaryNot();
				if (operand == null) {
					return null;
				}
				return new ASTUnaryNode(ASTNodeID.Not, token, operand);
			}
			return ParseFactor();
		}
		
		/// <summary>
		/// variable | (expression) | constant
		/// </summary>
		private ASTNode ParseFactor()
		{
			Token token = ReadTokenSkipWhiteSpace();
			switch (token.ID)
			{
				case TokenID.Variable :
					return new ASTUnaryNode(ASTNodeID.Variable, token, null);
				case TokenID.LeftParenthesis :
					ASTNode expression = ParseExpression();
					if (expression == null) {
						return null;
					}
					token = ReadTokenSkipWhiteSpace();
					if (token.ID != TokenID.RightParenthesis) {
						m_errors.Add(new ParsingError("Missing closing ')' parenthesis.", token.Column, token.RawValue));
						return null;
					}
					// Parentheses create no node of their own. The inner expression is returned
					// directly.
					return expression;
				case TokenID.Integer :
				case TokenID.Double :
				case TokenID.String :
					return new ASTUnaryNode(ASTNodeID.Constant, token, null);
				default :
					m_errors.Add(new ParsingError($"Unexpected token '{token.RawValue}'. An expression must start with either a left parenthesis, a constant, or a variable.", token.Column, token.RawValue));
					// The error is recorded, but a placeholder node is returned in place of null,
					// so the callers above go on parsing.
					return new ASTNodeUnknown(token);
			}
		}
		
		private static bool IsTokenEqualTo(Token token)
		{
			switch (token.ID)
			{
				case TokenID.EqualTo :
				case TokenID.EqualToCaseInsensitive :
				case TokenID.NotEqualTo :
				case TokenID.NotEqualToCaseInsensitive :
					return true;
				default :
					return false;
			}
		}
		
		private static bool IsTokenLessOrGreaterThan(Token token)
		{
			switch (token.ID)
			{
				case TokenID.LessThan :
				case TokenID.LessThanCaseInsensitive :
				case TokenID.LessThanEqual :
				case TokenID.LessThanEqualCaseInsensitive :
				case TokenID.GreaterThan :
				case TokenID.GreaterThanCaseInsensitive :
				case TokenID.GreaterThanEqual :
				case TokenID.GreaterThanEqualCaseInsensitive :
					return true;
				default :
					return false;
			}
		}
		
		private static ASTNodeID BinaryTokenIDToNodeID(TokenID id)
		{
			switch (id)
			{
				case TokenID.EqualTo :
					return ASTNodeID.EqualTo;
				case TokenID.EqualToCaseInsensitive :
					return ASTNodeID.EqualToCaseInsensitive;
				case TokenID.NotEqualTo :
					return ASTNodeID.NotEqualTo;
				case TokenID.NotEqualToCaseInsensitive :
					return ASTNodeID.NotEqualToCaseInsensitive;
				case TokenID.LessThan :
					return ASTNodeID.LessThan;
				case TokenID.LessThanCaseInsensitive :
					return ASTNodeID.LessThanCaseInsensitive;
				case TokenID.LessThanEqual :
					return ASTNodeID.LessThanEqual;
				case TokenID.LessThanEqualCaseInsensitive :
					return ASTNodeID.LessThanEqualCaseInsensitive;
				case TokenID.GreaterThan :
					return ASTNodeID.GreaterThan;
				case TokenID.GreaterThanCaseInsensitive :
					return ASTNodeID.GreaterThanCaseInsensitive;
				case TokenID.GreaterThanEqual :
					return ASTNodeID.GreaterThanEqual;
				case TokenID.GreaterThanEqualCaseInsensitive :
					return ASTNodeID.GreaterThanEqualCaseInsensitive;
				case TokenID.LogicalAnd :
					return ASTNodeID.LogicalAnd;
				case TokenID.LogicalOr :
					return ASTNodeID.LogicalOr;
				default :
					throw new ArgumentException("id isn't a binary node type.");
			}
		}
		
		/// <summary>
		/// Helper function that returns the next lexed token from the stream, but it skips
		/// any leading white space tokens in the stream, i.e. ' ', '\t', perhaps '\n', '\r', etc.
		/// </summary>
		/// <returns>Next token that isn't a white space token.</returns>
		public Token ReadTokenSkipWhiteSpace()
		{
			Token token = m_lexer.GetNextToken();
			while (token.ID == TokenID.WhiteSpace) {
				token = m_lexer.GetNextToken();
			}
			return token;
		}
		
		/// <summary>
		/// Helper function that returns the next lexed token from the stream, but skips over any
		/// starting white space tokens, i.e. the next >non-white-space< token. However, this function
		/// does peek the next token, NOT RETURN the actual non-white space token. On the next call to
		/// this method (or the lexer), the returned token is the same. Only after the non-white space
		/// token has been consumed (returned as a return value from ReadTokenSkipWhiteSpace) will
		/// the next call to this function return a different token.
		/// </summary>
		/// <returns>Next token that isn't a white space token.</returns>
		public Token PeekTokenSkipWhiteSpace()
		{
			Token token = m_lexer.PeekNextToken();
			while (token.ID == TokenID.WhiteSpace) {
				// Whitespace tokens are consumed from the lexer, so only the first non-whitespace
				// token stays peeked.
				m_lexer.GetNextToken();
				token = m_lexer.PeekNextToken();
			}
			return token;
		}
		
		/// <summary>
		/// Disposes the internal lexer instance.
		/// </summary>
		public void Dispose()
		{
			m_lexer.Dispose();
		}
	}
}
