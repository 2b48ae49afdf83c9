namespace SelmeTix.WebFrontend.Models
{
    /// <summary>
    /// Determines the category of the incident specified by the user when reporting bugs.
    /// </summary>
    public enum BugCategory
    {
        /// <summary>
        /// Explicit values keep each member's number fixed if members are reordered.
        /// </summary>
        Technical = 0,
        Gameplay = 1,
        Server = 2,
        PlayerBehavior = 3,
        Other = 4
    }
}
