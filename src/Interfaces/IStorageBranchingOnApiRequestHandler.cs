using System.Security.Claims;

namespace Sellerix.Storage.Branching.Api.Interfaces;

/// <summary>
/// Older request handler: sets the storage context from the given principal.
/// </summary>
public interface IStorageBranchingOnApiRequestHandler
{
    Task HandleAsync(long userId, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken);
}
