using System;

namespace SelmeTix.Installation
{
    /// <summary>
    /// Represents a block of contiguous actions that encompass a feature or component operation
    /// </summary>
    public abstract class ActionInstallationBlock
    {
        /// <summary>
        /// The starting action index in the action log / action collection (inclusive)
        /// </summary>
        public int ActionStartIndex { get; private set; }

        /// <summary>
        /// The ending action index in the action log / action collection (non-inclusive)
        /// </summary>
        public int ActionNonInclusiveEndIndex { get; private set; }

        /// <summary>
        /// The maximum progress for the installation operation.
        /// </summary>
        public long MaxProgress { get; private set; }

        /// <summary>
        /// Used for logging.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Begins an installation operation on the progress class such that the progress class is aware of
        /// the starting progress for the relative installation operation.
        /// </summary>
        /// <param name="currentProgress">The current progress for the installation block.</param>
        public abstract void BeginInstallation(long currentProgress);

        /// <summary>
        /// Updates the progress to the specified value.
        /// </summary>
        /// <param name="currentProgress">The current progress for the installation block.</param>
        public abstract void UpdateProgress(long currentProgress);
        
        /// <summary>
        /// Informs the listener that the progress is being updated.
        /// </summary>
        /// <remarks>
        /// Used to signal the callback channel that the feature block is full complete and the progress
        /// does not need/will not be updated prior to the next StartInstallation.
        /// </remarks>
        public abstract void EndInstallation();

        /// <summary>
        /// Begins a rollback operation.
        /// </summary>
        /// <param name="currentProgress">The current progress for the installation block.</param>
        public abstract void BeginRollback(long currentProgress);

        /// <summary>
        /// Informs the listener that the rollback is complete.
        /// </summary>
        public abstract void EndRollback();

        /// <summary>
        /// Creates a new representation of a block of actions.
        /// </summary>
        /// <param name="actionStartIndex">Action start index.</param>
        /// <param name="actionNonInclusiveEndIndex">Action non-inclusive end index.</param>
        /// <param name="maxProgress">Maximum progress for the block of actions.</param>
        /// <param name="displayName">Name for display (used internally).</param>
        public ActionInstallationBlock(int actionStartIndex, int actionNonInclusiveEndIndex, long maxProgress, string displayName)
        {
            // The range is half-open, so the block covers ActionNonInclusiveEndIndex -
            // ActionStartIndex actions and is empty when the two are equal.
            ActionStartIndex = actionStartIndex;
            ActionNonInclusiveEndIndex = actionNonInclusiveEndIndex;
            MaxProgress = maxProgress;
            // A null name falls back to "Actions" so log lines always carry some label.
            DisplayName = displayName ?? "Actions";
        }

        /// <summary>
        /// Reverses the indicies to represent direction change.
        /// </summary>
        /// <param name="actionCount">The number of actions contained within the containing collection.</param>
        public void Reverse(int actionCount)
        {
            // Mirrors the half-open range so it indexes the same actions in a reversed collection.
            // With 10 actions, [2, 5) becomes [5, 8): the old end 5 gives start 10 - 5 = 5 and the
            // old start 2 gives end 10 - 2 = 8.
            int backup = ActionStartIndex;
            // The old start must be saved before this assignment, because the new end is computed
            // from it.
            ActionStartIndex = actionCount - ActionNonInclusiveEndIndex;
            ActionNonInclusiveEndIndex = actionCount - backup;
        }
    }
}
