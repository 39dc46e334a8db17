using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;

namespace Sellerix.Storage.Logic
{
    /// <summary>
    /// Storage sync: the items of a branch changed after a version, leaving out the not-synced
    /// grids, with the branch's current version. Version 0 gives the whole storage.
    /// </summary>
    public class StorageLogic : IStorageLogic
    {
        /// <summary>
        /// Set by DI.AddStorageBranching for the static SyncStorageAsync, which runs outside any scope.
        /// </summary>
        internal static DbContextOptions<StorageDbContext>? DbContextOptions;

        private readonly StorageDbContext _dbContext;

        public StorageLogic(StorageDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public static async Task<Tuple<Dictionary<long, byte[]>, int>> SyncStorageAsync(int branchId, int version, string[] notSyncGrids, CancellationToken cancellationToken)
        {
            await using var dbContext = new StorageDbContext(DbContextOptions!);
            return await SyncStorageAsync(dbContext, branchId, version, notSyncGrids, cancellationToken);
        }

        Task<Tuple<Dictionary<long, byte[]>, int>> IStorageLogic.SyncStorageAsync(int branchId, int version, string[] notSyncGrids, CancellationToken cancellationToken)
            => SyncStorageAsync(_dbContext, branchId, version, notSyncGrids, cancellationToken);

        private static async Task<Tuple<Dictionary<long, byte[]>, int>> SyncStorageAsync(
                        StorageDbContext dbContext, int branchId, int version, string[] notSyncGrids, CancellationToken cancellationToken)
        {
            // The version is read first, so an item changed meanwhile is sent again on the next sync
            // rather than missed.
            int branchVersion = await dbContext.Branches.Where(x => x.Id == branchId).Select(x => x.Version).FirstAsync(cancellationToken);
            var items = await dbContext.StorageItems
                .Where(x => x.BranchId == branchId && (version == 0 || x.Version > version) && !notSyncGrids.Contains(x.Grid))
                .ToDictionaryAsync(x => x.Id, x => x.Data, cancellationToken);

            return Tuple.Create(items, branchVersion);
        }
    }
}
