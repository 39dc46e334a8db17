namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Sends a device the storage items changed since the version it holds.
    /// </summary>
    public interface IStorageOnApiSyncStorageHandler
    {
        Task<Tuple<Dictionary<long, byte[]>, int>> HandleAsync(int requestedVersion, CancellationToken cancellationToken);
    }
}
