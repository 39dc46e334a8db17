namespace Sellerix.Storage.Branching.Api.Interfaces;

/// <summary>
/// Older admin handler: the branch list and one branch's data.
/// </summary>
public interface IStorageBranchingOnApiStorageBranchHandler
{
    Task<List<StorageBranchData>> GetBranchesAsync(CancellationToken cancellationToken);

    Task<Tuple<Dictionary<long, byte[]>, int>> GetDataAsync(int branchId, CancellationToken cancellationToken);
}
