namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Supplied by the library's caller: the branch of anonymous requests.
    /// </summary>
    public interface IDefaultBranchResolver
    {
        Task<int> ResolveAsync(CancellationToken cancellationToken);
    }
}
