namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// A comparison or logical operator; Children[0] is the left operand, Children[1] the right.
	/// </summary>
	public class ASTBinaryNode : ASTNode
	{
		public ASTBinaryNode(ASTNodeID id, Token token, ASTNode left, ASTNode right)
			: base(id, new Token[] { token }, new ASTNode[] { left, right })
		{
		}
	}
}
