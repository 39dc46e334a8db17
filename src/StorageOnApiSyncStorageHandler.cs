/*
 * Answers a client's sync request for the branch held in the storage context. It compares the
 * client's version with the branch's current version and sends no data when they match. Otherwise
 * it syncs from the client's version or from 0, then records the current version for the user's
 * device.
 */
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
	internal class StorageOnApiSyncStorageHandler : IStorageOnApiSyncStorageHandler
    {
        private readonly IStorageHelper _storageHelper;
        private readonly IStorageContext _storageContext;
        private readonly IStorageLogic _storageLogic;
        private readonly IStorageBranchRepositoryService _storageBranchRepositoryService;

        private readonly IStorageContextUserClaimInitializer _storageContextUserClaimInitializer;

        public StorageOnApiSyncStorageHandler(
            IStorageHelper storageHelper,
            IStorageContext storageContext,
            IStorageLogic storageLogic,
            IStorageBranchRepositoryService storageBranchRepositoryService,
            IStorageContextUserClaimInitializer storageContextUserClaimInitializer)
        {
            _storageContext = storageContext;
            _storageLogic = storageLogic;
            _storageBranchRepositoryService = storageBranchRepositoryService;
            _storageContextUserClaimInitializer = storageContextUserClaimInitializer;
            _storageHelper = storageHelper;
        }

        public async Task<Tuple<Dictionary<long, byte[]>, int>> HandleAsync(int requestedVersion, CancellationToken cancellationToken)
        {
            // The context's BranchId must already be set for this request, for example by the
            // request handler.
            int branchVersion = await _storageBranchRepositoryService.GetBranchVersionAsync(_storageContext.BranchId, cancellationToken);

            if (requestedVersion == branchVersion)
            {
                // A null dictionary means the client is up to date, so only the version is
                // returned.
                return new Tuple<Dictionary<long, byte[]>, int>(null, branchVersion);
            }

            // A negative version, or one ahead of the branch, resets to 0. With the branch at 10,
            // a request for 12 becomes 0 while 7 stays 7.
            if (requestedVersion < 0 || requestedVersion > branchVersion)
            {
                requestedVersion = 0;
            }

            var syncStorage = await _storageLogic.SyncStorageAsync(_storageContext.BranchId, requestedVersion,
                _storageHelper.NotSyncGrids, cancellationToken);

            // This records the version read before the sync, not a value taken from syncStorage.
            await _storageContextUserClaimInitializer.UpdateAsync(branchVersion, cancellationToken);

            return syncStorage;
        }
    }
}
