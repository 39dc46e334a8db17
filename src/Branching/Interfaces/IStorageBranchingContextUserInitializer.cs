using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Sets the storage context for a user's device on a branch.
    /// </summary>
    public interface IStorageBranchingContextUserInitializer
    {
        /// <summary>
        /// The branch at the device's recorded version, or at the branch's version when there is none.
        /// </summary>
        Task<IStorageContext> InitAsync(int branchId, long userId, string deviceToken, CancellationToken cancellationToken);

        /// <summary>
        /// Records the version for the device and moves the context to it.
        /// </summary>
        Task<IStorageContext> InitAsync(int branchId, long userId, string deviceToken, int branchVersion, CancellationToken cancellationToken);
    }
}
