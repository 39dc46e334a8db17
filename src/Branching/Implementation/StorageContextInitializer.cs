using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Implementation
{
    /// <summary>
    /// Sets the per-request storage context: to the default branch, to a branch, or to a user's
    /// device on a branch. A branch is seen at the device's recorded version, else at its current one.
    /// </summary>
    public class StorageContextInitializer : IStorageContextInitializer, IStorageBranchingContextUserInitializer, IStorageBranchingContextDefaultInitializer
    {
        private readonly IStorageBranchRepositoryService _storageRepositoryService;
        private readonly IDefaultBranchResolver _defaultBranchResolver;

        public StorageContextInitializer(
                        IStorageBranchRepositoryService storageRepositoryService,
                        StorageContext storageContext,
                        IDefaultBranchResolver defaultBranchResolver)
        {
            _storageRepositoryService = storageRepositoryService;
            StorageContext = storageContext;
            _defaultBranchResolver = defaultBranchResolver;
        }

        protected StorageContext StorageContext { get; }

        public async Task<IStorageContext> InitAsync(CancellationToken cancellationToken)
            => await InitAsync(await _defaultBranchResolver.ResolveAsync(cancellationToken), cancellationToken);

        public Task<IStorageContext> InitAsync(int branchId, CancellationToken cancellationToken)
            => InitVersionAsync(branchId, 0, cancellationToken);

        public async Task<IStorageContext> InitAsync(int branchId, long userId, string deviceToken, CancellationToken cancellationToken)
        {
            int branchVersion = await _storageRepositoryService.GetUserDeviceBranchVersionAsync(branchId, userId, deviceToken, cancellationToken);
            return await InitVersionAsync(branchId, branchVersion, cancellationToken);
        }

        public async Task<IStorageContext> InitAsync(int branchId, long userId, string deviceToken, int branchVersion, CancellationToken cancellationToken)
        {
            await _storageRepositoryService.SetUserDeviceBranchVersionAsync(userId, deviceToken, branchVersion, cancellationToken);
            StorageContext.Init(branchId, branchVersion);
            return StorageContext;
        }

        /// <summary>
        /// A version of 0 means none is recorded, and the branch's current version is taken.
        /// </summary>
        private async Task<IStorageContext> InitVersionAsync(int branchId, int branchVersion, CancellationToken cancellationToken)
        {
            if (branchVersion == 0)
            {
                branchVersion = await _storageRepositoryService.GetBranchVersionAsync(branchId, cancellationToken);
            }

            StorageContext.Init(branchId, branchVersion);
            return StorageContext;
        }
    }
}
