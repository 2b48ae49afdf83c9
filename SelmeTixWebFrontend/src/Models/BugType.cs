namespace SelmeTix.WebFrontend.Models
{
    /// <summary>
    /// Describes the type associated to a bug report.
    /// </summary>
    public enum BugType
    {
        /// <summary>
        /// Numbers are explicit, so a new member needs its own number.
        /// </summary>
        Improvement = 0,
        Feature = 1,
        Bug = 2,
        Blocker = 3
    }
}
