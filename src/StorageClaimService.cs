/*
 * Reads and writes the branch and device-token claims that tie an authenticated user to a storage
 * branch. Get builds the two claims under the same names that Validate later looks up, so those
 * names must stay in step.
 */
using System.Security.Claims;
using Sellerix.Storage.Branching.Api.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
	public class StorageClaimService : IStorageClaimService
	{
		private const string BranchClaimName = "Branch";
		private const string DeviceTokenClaim = "DeviceToken";

		/// <summary>
		/// Checks the user id, then the branch, then the device token, and returns false with
		/// errorMessage set at the first problem. Outputs not yet reached keep 0 or empty.
		/// </summary>
		public bool Validate(ClaimsPrincipal claimsPrincipal, out long userId, out int branchId, out string deviceToken, out string? errorMessage)
		{
			userId = 0;
			branchId = 0;
			deviceToken = string.Empty;
            errorMessage = null;

            string? userIdClaimValue = claimsPrincipal.FindFirstValue(ClaimTypes.NameIdentifier);
			if (string.IsNullOrEmpty(userIdClaimValue))
			{
				errorMessage = $"{nameof(ClaimsPrincipal)} not contains {nameof(ClaimTypes.NameIdentifier)} not exist for authenticated request";
				return false;
			}

            // long.Parse throws on a non-numeric or out-of-range identifier rather than returning
            // false.
            userId = long.Parse(userIdClaimValue);

			Claim? branchClaim = claimsPrincipal.FindFirst(BranchClaimName);
			if (branchClaim == null)
			{
				errorMessage = $"User claim by key='{BranchClaimName}' not set. Please initialize user claim";
				return false;
			}

			if (!int.TryParse(branchClaim.Value, out branchId))
			{
				errorMessage = $"Cannot parse branchId from string value='{branchClaim.Value}'";
				return false;
			}

            Claim? deviceTokenClaim = claimsPrincipal.FindFirst(DeviceTokenClaim);
			if (deviceTokenClaim == null)
			{
                errorMessage = $"User claim by key='{DeviceTokenClaim}' not set. Please initialize user claim";
                return false;
            }

            if (string.IsNullOrEmpty(deviceTokenClaim.Value))
			{
				errorMessage = $"Cannot parse deviceToken from string value='{deviceToken}'";
                return false;
            }

            deviceToken = deviceTokenClaim.Value;

			return true;
		}

		public (Claim branchClaim, Claim deviceTokenClaim) Get(int branchId, string deviceToken)
		{
			// The branch id is stored as its decimal string, so 42 becomes "42", which
			// int.TryParse in Validate reads back.
			Claim branchIdClaim = new(BranchClaimName, $"{branchId}");
            Claim deviceTokenClaim = new(DeviceTokenClaim, deviceToken);
            return (branchIdClaim, deviceTokenClaim);
        }
	}
}
