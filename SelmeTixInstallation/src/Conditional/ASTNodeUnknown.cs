namespace SelmeTix.Installation.Conditional
{
	/// <summary>
	/// Stands where the parser met a token that cannot start an expression; the parse records an
	/// error for it.
	/// </summary>
	public class ASTNodeUnknown : ASTNode
	{
		public ASTNodeUnknown(Token token)
			: base(ASTNodeID.Unknown, new Token[] { token }, new ASTNode[0])
		{
		}
	}
}
