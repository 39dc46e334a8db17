/*
 * Serves branch listings and one branch's data outside the per-user sync flow. Listings hold
 * active, non-deleted branches sorted by name, and the data is a sync of a given branch from
 * version 0 that passes the helper's NotSyncGrids.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL.Repository;

namespace Sellerix.Storage.Branching.Api
{
    public class StorageOnApiStorageBranchHandler : IStorageOnApiStorageBranchHandler
    {
        private readonly IStorageHelper _storageHelper;
        private readonly IStorageLogic _storageLogic;
        private readonly IBranchRepository _branchRepository;

        public StorageOnApiStorageBranchHandler(
            IStorageLogic storageLogic,
            IStorageHelper storageHelper,
            IBranchRepository branchRepository)
        {
            _storageLogic = storageLogic;
            _storageHelper = storageHelper;
            _branchRepository = branchRepository;
        }

        public async Task<IEnumerable<IStorageBranchData>> GetBranchesAsync(CancellationToken cancellationToken)
        {
            var branches = await _branchRepository
                .Query()
                .Where(x => x.DeletedAt == null && x.IsActive)
                .OrderBy(x => x.Name)
                .ToListAsync(cancellationToken);

            // Rows are loaded first. The Select is deferred, so each enumeration of the result
            // builds new StorageBranchData objects.
            return branches.Select(x => new StorageBranchData(x.Id, x.Name, x.Tags));
        }

        public async Task<Tuple<Dictionary<long, byte[]>, int>> GetDataAsync(int branchId, CancellationToken cancellationToken)
        {
            // Version 0 is the same starting point the sync handler falls back to for out-of-range
            // requested versions.
            return await _storageLogic.SyncStorageAsync(branchId, 0, _storageHelper.NotSyncGrids, cancellationToken);
        }
    }
}
