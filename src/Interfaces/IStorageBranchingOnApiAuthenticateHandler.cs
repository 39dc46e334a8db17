using System.Security.Claims;

namespace Sellerix.Storage.Branching.Api.Interfaces;

/// <summary>
/// Older sign-in handler: picks the user's branch and returns the claims to issue.
/// </summary>
public interface IStorageBranchingOnApiAuthenticateHandler
{
    Task<(int, (Claim, Claim))> HandleAsync(long userId, string deviceToken, string? branchTags, CancellationToken cancellationToken);
}
