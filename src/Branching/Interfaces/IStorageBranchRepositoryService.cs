namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Reads and writes users' branches, branch versions and the versions their devices hold.
    /// </summary>
    public interface IStorageBranchRepositoryService
    {
        Task<int?> FindBranchIdAsync(long userId, CancellationToken cancellationToken);

        Task SetUserBranchAsync(long userId, int branchId, CancellationToken cancellationToken);

        Task<int> GetBranchVersionAsync(int branchId, CancellationToken cancellationToken);

        /// <summary>
        /// The version the device last received on this branch; 0 when it has none there.
        /// </summary>
        Task<int> GetUserDeviceBranchVersionAsync(int branchId, long userId, string deviceToken, CancellationToken cancellationToken);

        /// <summary>
        /// Records the version the device received on the user's stored branch.
        /// </summary>
        Task SetUserDeviceBranchVersionAsync(long userId, string deviceToken, int branchVersion, CancellationToken cancellationToken);
    }
}
