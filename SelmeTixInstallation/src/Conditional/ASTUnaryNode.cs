namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// A '!' with its operand, or a variable or constant leaf whose child is null.
	/// </summary>
	public class ASTUnaryNode : ASTNode
	{
		public ASTUnaryNode(ASTNodeID id, Token token, ASTNode child)
			: base(id, new Token[] { token }, new ASTNode[] { child })
		{
		}
	}
}
