using System.Security.Claims;

namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Runs at sign-in: picks the user's branch and returns the claims to issue.
    /// </summary>
    public interface IStorageOnApiAuthenticateHandler
    {
        Task<(int branchId, (Claim branchClaim, Claim deviceTokenClaim))> HandleAsync(
                        long userId, string deviceToken, string? branchTags, CancellationToken cancellationToken);
    }
}
