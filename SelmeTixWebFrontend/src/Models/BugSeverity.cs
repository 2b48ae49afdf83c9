namespace SelmeTix.WebFrontend.Models
{
    /// <summary>
    /// Describes the severity associated with the bug.
    /// </summary>
    public enum BugSeverity
    {
        /// <summary>
        /// Lower numbers are more severe: Critical is 0 and Comment is 4.
        /// </summary>
        Critical = 0,
        Important = 1,
        Normal = 2,
        Minor = 3,
        Comment = 4
    }
}
