using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Sets the storage context to the default branch, as for an anonymous request.
    /// </summary>
    public interface IStorageBranchingContextDefaultInitializer
    {
        Task<IStorageContext> InitAsync(CancellationToken cancellationToken);
    }
}
