using System.Security.Claims;

namespace Sellerix.Storage.Branching.Api.Interfaces
{
    /// <summary>
    /// Issues the branch and device claims on sign-in and reads them back on later requests.
    /// </summary>
    public interface IStorageClaimService
    {
        bool Validate(ClaimsPrincipal claimsPrincipal, out long userId, out int branchId, out string deviceToken, out string? errorMessage);

        (Claim branchClaim, Claim deviceTokenClaim) Get(int branchId, string deviceToken);
    }
}
