/*
 * Overall progress as current out of maximum; exe packages report on a scale of 0 to 1000.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    void UpdateOverallProgressDelegate( long currentProgress, long maxProgress );
}
