namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Admin calls: the branch list and one branch's data.
    /// </summary>
    public interface IStorageOnApiStorageBranchHandler
    {
        Task<IEnumerable<IStorageBranchData>> GetBranchesAsync(CancellationToken cancellationToken);

        Task<Tuple<Dictionary<long, byte[]>, int>> GetDataAsync(int branchId, CancellationToken cancellationToken);
    }
}
