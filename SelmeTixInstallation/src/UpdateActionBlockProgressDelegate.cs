/*
 * Progress report for one action block: id, display name, current value and maximum.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    void UpdateActionBlockProgressDelegate( string id, string displayName, long currentProgress, long maxProgress );
}
