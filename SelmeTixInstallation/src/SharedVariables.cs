/*
 * Holds one shared integer key: the hash code of a fixed string.
 */
namespace SelmeTix.Installation {
	public static class SharedVariables {
		public static readonly int FileSearchVariable = "FileSearchVariable".GetHashCode();
	}
}
