namespace Sellerix.Storage.Interfaces
{
    /// <summary>
    /// Per-request storage context: the branch a request works on and the version it sees.
    /// </summary>
    public interface IStorageContext
    {
        int BranchId { get; }
        int BranchVersion { get; }
    }
}
