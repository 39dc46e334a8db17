using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Runs on each API request: sets the storage context from the HTTP user.
    /// </summary>
    public interface IStorageOnApiRequestHandler
    {
        Task<IStorageContext> HandleAsync(CancellationToken cancellationToken);
    }
}
