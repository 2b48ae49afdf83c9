namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// condition ? whenTrue : whenFalse, with the '?' and ':' tokens; the children are in that order.
	/// </summary>
	public class ASTTernaryNode : ASTNode
	{
		public ASTTernaryNode(ASTNodeID id, Token[] tokens, ASTNode condition, ASTNode whenTrue, ASTNode whenFalse)
			: base(id, tokens, new ASTNode[] { condition, whenTrue, whenFalse })
		{
		}
	}
}
