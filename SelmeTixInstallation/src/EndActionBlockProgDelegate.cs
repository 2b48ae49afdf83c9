/*
 * Signals the end of an action block, given its ID and display name.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    void EndActionBlockProgDelegate( string id, string displayName );
}
