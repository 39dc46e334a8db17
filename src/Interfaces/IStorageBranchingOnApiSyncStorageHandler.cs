using System.Security.Claims;

namespace Sellerix.Storage.Branching.Api.Interfaces;

/// <summary>
/// Older sync handler: sends a device the storage items changed since the version it holds.
/// </summary>
public interface IStorageBranchingOnApiSyncStorageHandler
{
    Task<Tuple<Dictionary<long, byte[]>?, int>> HandleAsync(long userId, int requestedVersion, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken);
}
