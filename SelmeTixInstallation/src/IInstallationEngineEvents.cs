/*
 * Progress and lifecycle events. The whole operation has Begin, Completed and
 * UpdateOverallProgress events. Features and dependencies each have begin and end events for
 * installation and rollback, plus per-block progress. Begin and update events carry an id, a
 * display name and current and maximum progress, while end events carry only the id and display
 * name.
 */
namespace SelmeTix.Installation
{
    public
    interface IInstallationEngineEvents
    {
        event UpdateActionBlockProgressDelegate BeginFeatureInstallationOperation;
        event EndActionBlockProgDelegate        EndFeatureInstallationOperation;
        event UpdateActionBlockProgressDelegate BeginFeatureRollback;
        event EndActionBlockProgDelegate        EndFeatureRollback;
        event UpdateActionBlockProgressDelegate UpdateFeatureProgress;
        event UpdateOverallProgressDelegate     UpdateOverallProgress;
        event InstallationOperationCompletedDelegate InstallationOperationCompleted;
        event InstallationOperationBeginDelegate InstallationOperationBegin;
        event UpdateActionBlockProgressDelegate BeginDependencyInstallationOperation;
        event EndActionBlockProgDelegate        EndDependencyInstallationOperation;
        event UpdateActionBlockProgressDelegate BeginDependencyRollback;
        event EndActionBlockProgDelegate        EndDependencyRollback;
        event UpdateActionBlockProgressDelegate UpdateDependencyProgress;
    }
}
