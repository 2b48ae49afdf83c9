using System.Collections.Generic;

namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// A node of the parsed condition tree: its kind, the tokens it was read from and its operands.
	/// </summary>
	public abstract class ASTNode
	{
		public ASTNodeID ID { get; private set; }
		public IReadOnlyList<Token> Tokens { get; private set; }
		public IReadOnlyList<ASTNode> Children { get; private set; }

		protected ASTNode(ASTNodeID id, Token[] tokens, ASTNode[] children)
		{
			ID = id;
			Tokens = tokens;
			Children = children;
		}
	}
}
