using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Sets the per-request storage context from the current HTTP user's claims.
    /// </summary>
    public interface IStorageContextUserClaimInitializer
    {
        Task<IStorageContext> InitContextUserClaimAsync(CancellationToken cancellationToken);

        Task UpdateAsync(int branchVersion, CancellationToken cancellationToken);
    }
}
