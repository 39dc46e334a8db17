using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Sets the storage context to a branch at its current version.
    /// </summary>
    public interface IStorageContextInitializer
    {
        Task<IStorageContext> InitAsync(int branchId, CancellationToken cancellationToken);
    }
}
