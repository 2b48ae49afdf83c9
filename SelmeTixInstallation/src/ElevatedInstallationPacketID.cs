/*
 * Identifiers for packet kinds. Most names mirror IInstallationEngineEvents events, e.g.
 * UpdateOverallProgress is 9, alongside Initialize, LogMessage and UserCancel. The numbers are
 * explicit, so renumbering a member changes what a stored or received value means.
 */
namespace SelmeTix.Installation
{
    public
    enum ElevatedInstallationPacketID : int
    {
        /// <summary>
        /// Unknown is 0, the value of an unset enum field.
        /// </summary>
        Unknown                             =  0,
        Initialize                          =  1,
        InstallationOperationComplete       =  2,
        InstallationOperationBegin          =  3,
        BeginFeatureInstallationOperation   =  4,
        EndFeatureInstallationOperation     =  5,
        BeginFeatureRollback                =  6,
        EndFeatureRollback                  =  7,
        UpdateFeatureProgress               =  8,
        UpdateOverallProgress               =  9,
        LogMessage                          = 10,
        UserCancel                          = 11,

        BeginDependencyInstallationOperation=12,
        EndDependencyInstallationOperation  =13,
        BeginDependencyRollback             =14,
        EndDependencyRollback               =15,
        UpdateDependencyProgress            =16,
    }
}
