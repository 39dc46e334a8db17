namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Branch summary handed to API callers.
    /// </summary>
    public interface IStorageBranchData
    {
        int BranchId { get; }
        string BranchName { get; }
        string BranchTags { get; }
    }
}
