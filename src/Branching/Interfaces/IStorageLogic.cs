namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Storage sync: the items of a branch changed after a version, with the branch's version.
    /// </summary>
    public interface IStorageLogic
    {
        Task<Tuple<Dictionary<long, byte[]>, int>> SyncStorageAsync(int branchId, int version, string[] notSyncGrids, CancellationToken cancellationToken);
    }
}
