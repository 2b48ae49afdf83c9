using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// Holds a parsed conditional expression. Includes methods
	/// for querying the expression and executing the expression.
	/// </summary>
	public class ConditionalExpression
	{
		/// <summary>
		/// Spent ExpressionValue instances are returned here and reused by GetValue, so repeated
		/// executions allocate few new values. A value must not be pushed here while it is still
		/// referenced from m_stack.
		/// </summary>
		private Stack<ExpressionValue> m_valuePool;
		/// <summary>
		/// Evaluation stack. Each executed node leaves exactly one result on top of it, and binary
		/// nodes combine the top two entries in place.
		/// </summary>
		private Stack<ExpressionValue> m_stack;

		/// <summary>
		/// The root <see cref="ASTNode"/> of the AST tree. This is the root node
		/// of the top of the conditional expression parse tree.
		/// </summary>
		public ASTNode RootNode { get; private set; }

		/// <summary>
		/// A read-only collection of <see cref="ParsingError"/>s. If there wasn't
		/// any errors found during lexing/parsing, then this collection will be empty.
		/// </summary>
		public IReadOnlyList<ParsingError> Errors { get; private set; }

		/// <summary>
		/// Indicates if the parsed conditional expression is valid.
		/// </summary>
		public bool IsValidExpression
		{
			// Both checks are needed, because a parse can fail with a null root and no recorded
			// error, for example on an empty stream.
			get { return Errors.Count == 0 && RootNode != null; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConditionalExpression"/> class.
		/// </summary>
		/// <param name="rootNode">The root of the AST.</param>
		/// <param name="errors">If any possible parsing errors are found, they are in this collection.
		/// If the <paramref name="rootNode"/> is null, then this collection
		/// should contain at least one error indicating what's wrong.</param>
		public ConditionalExpression(ASTNode rootNode, IReadOnlyList<ParsingError> errors)
		{
			RootNode = rootNode;
			Errors = errors;
		}

		/// <summary>
		/// Executes the conditional expression, evaluates it's validity.
		/// </summary>
		/// <param name="engine">your own implementation of <see cref="IInstallationEngine"/>,
		/// the engine provides the execution context, i.e. the variable evaluator.</param>
		/// <returns>True if the expression evaluates to true, false otherwise.</returns>
		public bool Execute(IInstallationEngine engine)
		{
			// Execute relies on the tree being complete, since ExecuteNode would otherwise reach
			// nodes it cannot evaluate.
			if (!IsValidExpression)
			{
				throw new InvalidOperationException("Cannot execute an invalid expression.");
			}

			// The pool and the stack are created lazily on the first call and kept for later calls
			// on the same instance.
			if (m_valuePool == null)
			{
				m_valuePool = new Stack<ExpressionValue>();
			}

			if (m_stack == null)
			{
				m_stack = new Stack<ExpressionValue>();
			}
			else
			{
				// The stack is cleared so that an exception thrown in an earlier run cannot leave
				// stale entries under the new result.
				m_stack.Clear();
			}

			ExecuteNode(RootNode, engine);
			// The whole tree leaves one result on the stack. That value goes back to the pool once
			// its boolean has been read.
			ExpressionValue value = m_stack.Pop();
			m_valuePool.Push(value);
			return value.Value;
		}

		/// <summary>
		/// Executed during execution of the expressions.
		/// Used to build up a results stack based on the evaluation
		/// of the expression branch.
		/// </summary>
		/// <returns>An existing value if it can pull one from the pool, else
		/// a new value instance.</returns>
		private ExpressionValue GetValue()
		{
			// A pooled value still holds whatever it held last time. Callers must overwrite it
			// completely through SetValue or Value.
			if (m_valuePool.Count > 0) {
				return m_valuePool.Pop();
			}
			return new ExpressionValue();
		}

		/// <summary>
		/// Executes a single node.
		/// </summary>
		/// <param name="node">Node to execute.</param>
		/// <param name="engine">Current execution context.</param>
		private void ExecuteNode(ASTNode node, IInstallationEngine engine)
		{
			if (node is ASTBinaryNode) {
				ExecuteBinaryNode((ASTBinaryNode)node, engine);
			}
			else if (node is ASTUnaryNode) {
				ExecuteUnaryNode((ASTUnaryNode)node, engine);
			}
			else if (node is ASTTernaryNode) {
				ExecuteTernaryNode((ASTTernaryNode)node, engine);
			}
			else {
				// This is also reached for any node type other than the three handled above, such
				// as an ASTNodeUnknown. A parse that produced such a node still records an error,
				// so Execute normally rejects it first.
				throw new NotSupportedException("Uncrecognized ASTNode: " + node.GetType().ToString());
			}
		}

		/// <summary>
		/// Executes a ternary node.
		///		format is "(condition expression) ? (true path expression) : (false path expression);
		/// result is left on the top of the stack. Other items may also be left on the stack below it.
		/// </summary>
		/// <param name="node">Node to execute.</param>
		/// <param name="engine">Execution context.</param>
		private void ExecuteTernaryNode(ASTTernaryNode node, IInstallationEngine engine)
		{
			ExecuteNode(node.Children[0], engine);
			// Only the chosen branch is evaluated, so a variable in the other branch is never
			// looked up and cannot throw. The branch result stays on top of the stack as the
			// ternary's result.
			ExpressionValue conditionResult = m_stack.Pop();
			if (conditionResult.Value) {
				ExecuteNode(node.Children[1], engine);
			}
			else {
				ExecuteNode(node.Children[2], engine);
			}
			// The condition value is returned to the pool only after it has been popped, so it is
			// never still on the stack when the pool hands it out again.
			m_valuePool.Push(conditionResult);
		}

		/// <summary>
		/// Executes a binary node.
		///		format is left node expression (id) right node expression.
		/// result is left on the top of the stack. Other items may also be left on the stack below it.
		/// </summary>
		/// <param name="node">Node to execute.</param>
		/// <param name="engine">Current execution context.</param>
		private void ExecuteBinaryNode(ASTBinaryNode node, IInstallationEngine engine)
		{
			ExpressionValue rightValue;
			ExpressionValue leftValue;
			switch (node.ID)
			{
				case ASTNodeID.EqualTo :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					// The right operand is popped and the left is peeked. The left value object is
					// overwritten with the result, which avoids a push. For example, 3 < 5 leaves
					// the left slot holding true, and the right value goes back to the pool.
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.Equals(rightValue);
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.EqualToCaseInsensitive :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					// The case-insensitive forms differ from the plain forms only in the
					// StringComparison passed to the comparison.
					leftValue.Value = leftValue.Equals(rightValue, StringComparison.InvariantCultureIgnoreCase);
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.NotEqualTo :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = !leftValue.Equals(rightValue);
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.NotEqualToCaseInsensitive :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = !leftValue.Equals(rightValue, StringComparison.InvariantCultureIgnoreCase);
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.LessThan :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue) < 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.LessThanCaseInsensitive :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue, StringComparison.InvariantCultureIgnoreCase) < 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.LessThanEqual :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue) <= 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.LessThanEqualCaseInsensitive :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue, StringComparison.InvariantCultureIgnoreCase) <= 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.GreaterThan :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue) > 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.GreaterThanCaseInsensitive :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue, StringComparison.InvariantCultureIgnoreCase) > 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.GreaterThanEqual :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue) >= 0;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.GreaterThanEqualCaseInsensitive :
					ExecuteNode(node.Children[0], engine);
					ExecuteNode(node.Children[1], engine);
					rightValue = m_stack.Pop();
					leftValue = m_stack.Peek();
					leftValue.Value = leftValue.CompareTo(rightValue, StringComparison.InvariantCultureIgnoreCase) >= 0 ;
					m_valuePool.Push(rightValue);
					break;
				case ASTNodeID.LogicalAnd :
					ExecuteNode(node.Children[0], engine);
					// The left result stays on the stack. If it is false it already is the result
					// of the && expression, so the right side is never evaluated or looked up.
					leftValue = m_stack.Peek();
					if (leftValue.Value)
					{
						// No need to eval right value if left value is false.
						ExecuteNode(node.Children[1], engine);
						rightValue = m_stack.Pop();
						leftValue.Value = rightValue.Value;
						m_valuePool.Push(rightValue);
					}
					break;
				case ASTNodeID.LogicalOr :
					ExecuteNode(node.Children[0], engine);
					// If the left side is true it stays on the stack as the result, and the right
					// side is skipped.
					leftValue = m_stack.Peek();
					if (!leftValue.Value)
					{
						// No need to eval right value if left value is true
						ExecuteNode(node.Children[1], engine);
						rightValue = m_stack.Pop();
						leftValue.Value = rightValue.Value;
						m_valuePool.Push(rightValue);
					}
					break;
				default :
					throw new ArgumentException("id isn't a binary node type.");
			}
		}

		/// <summary>
		/// Executes a unary node. 
		///		format is either '!' expression, or expression, or ( expression ).
		///		Format is determined by node id.
		/// Result is left on the top of the stack. Other items may also be left on the stack below it.
		/// </summary>
		/// <param name="node">Node to execute.</param>
		/// <param name="engine">Execution context.</param>
		private void ExecuteUnaryNode(ASTUnaryNode node, IInstallationEngine engine)
		{
			string value;
			switch (node.ID)
			{
				case ASTNodeID.Not :
					ExecuteNode(node.Children[0], engine);
					// The operand's value is negated in place, so it takes the place of the result
					// on the stack.
					ExpressionValue exprVal = m_stack.Peek();
					exprVal.Value = !exprVal.Value;
					break;
				case ASTNodeID.Variable :
					// A variable the engine cannot supply ends the evaluation with an exception
					// rather than being treated as false or empty.
					if (engine.TryGetProcessedVariableValue(node.Tokens[0].Value, out value))
					{
						PushNewValue(value);
					}
					else
					{
						throw new InvalidOperationException($"Variable {node.Tokens[0].Value} could not be retrieved.");
					}
					break;
				case ASTNodeID.Constant :
					PushNewValue(node.Tokens[0].Value);
					break;
				default :
					throw new ArgumentException("id isn't an unary node type.");
			}
		}
		
		/// <summary>
		/// Helper function. Attempts to convert <paramref name="value"/>
		/// to a boolean, a long, or a double. if it cannot convert
		/// to any of those types, its taken as a string.
		/// </summary>
		/// <param name="value">Value to convert to a new type.</param>
		private void PushNewValue(string value)
		{
			ExpressionValue newVal = GetValue();
			// A null value from the engine is stored as-is, skipping the parsing below.
			if (value == null) {
				newVal.SetValue(value);
			}
			else if (bool.TryParse(value, out bool boolVal)) {
				newVal.Value = boolVal;
			}
			else if (long.TryParse(value, out long longVal)) {
				newVal.SetValue(longVal);
			}
			else if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double doubleVal)) {
				newVal.SetValue(doubleVal);
			}
			else {
				newVal.SetValue(value);
			}
			m_stack.Push(newVal);
		}
	}
}
