/*
 * Serves the branch API from read-only storage. GetBranchesAsync returns only branches that are
 * active and not soft-deleted (DeletedAt null), ordered by name and projected to id, name and
 * tags. GetDataAsync passes version 0 to StorageLogic.SyncStorageAsync, so it returns the whole
 * storage of the branch rather than a delta. The grids listed by the helper's GetNotSyncGrids go
 * into the same call.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Common;
using Sellerix.Storage.DAL.Repository;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.Logic;

namespace Sellerix.Storage.Branching.Api;

/// <summary>
/// Обработчик события запроса к api веток
/// </summary>
public class StorageBranchingOnApiStorageBranchHandler : IStorageBranchingOnApiStorageBranchHandler
{
    /// <summary>
    /// Supplies the grid list passed to SyncStorageAsync by GetDataAsync.
    /// </summary>
    private readonly IStorageHelper _storageHelper;
    /// <summary>
    /// Gives the branch repository, queried without writes.
    /// </summary>
    private readonly IStorageReadOnlyRepositoryLibrary _storageReadOnlyRepositoryLibrary;

    /// <inheritdoc />
    public StorageBranchingOnApiStorageBranchHandler(
        IStorageReadOnlyRepositoryLibrary storageReadOnlyRepositoryLibrary,
        IStorageHelper storageHelper)
    {
        _storageReadOnlyRepositoryLibrary = storageReadOnlyRepositoryLibrary;
        _storageHelper = storageHelper;
    }

    /// <summary>
    /// Обработчик вовзращения всех веток
    /// </summary>
    public Task<List<StorageBranchData>> GetBranchesAsync(CancellationToken cancellationToken)
        => _storageReadOnlyRepositoryLibrary.Get<IBranchRepository>()
            .Query()
            .Where(x => x.DeletedAt == null && x.IsActive)
            .OrderBy(x => x.Name)
            .Select(x => new StorageBranchData(x.Id, x.Name, x.Tags))
            .ToListAsync(cancellationToken);
    

    /// <summary>
    /// Обработчик запроса на возвращения стораджа по ветке
    /// </summary>
    public async Task<Tuple<Dictionary<long, byte[]>, int>> GetDataAsync(int branchId, CancellationToken cancellationToken)
        => await StorageLogic.SyncStorageAsync(branchId, 0, _storageHelper.GetNotSyncGrids(), cancellationToken);
}
