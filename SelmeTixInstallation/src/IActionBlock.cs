/*
 * Minimal identity of an action block: an ID and a display name.
 */
namespace SelmeTix.Installation
{
    public
    interface IActionBlock
    {
        string ID { get; }
        string DisplayName { get; }
    }
}
