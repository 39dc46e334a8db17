/*
 * Sets up the branching context for each API request. Authenticated principals get the user
 * context, built from the Branch and DeviceToken claims issued at authentication. Principals with
 * no identity or an unauthenticated one get the default context. A missing, unparsable or empty
 * claim on an authenticated principal throws a plain Exception rather than falling back to the
 * default context. So a token issued without these claims fails every request.
 */
using System.Security.Claims;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;

namespace Sellerix.Storage.Branching.Api;

/// <summary>
/// Обработчик события запроса к апи
/// </summary>
class StorageBranchingOnApiRequestHandler : IStorageBranchingOnApiRequestHandler
{
    private const string BranchClaimName = "Branch";
    private const string DeviceTokenClaim = "DeviceToken";
    private readonly IStorageBranchingContextUserInitializer _storageBranchingContextUserInitializer;
    private readonly IStorageBranchingContextDefaultInitializer _storageBranchingContextDefaultInitializer;

    /// <inheritdoc />
    public StorageBranchingOnApiRequestHandler(
        IStorageBranchingContextUserInitializer storageBranchingContextUserInitializer,
        IStorageBranchingContextDefaultInitializer storageBranchingContextDefaultInitializer)
    {
        _storageBranchingContextUserInitializer = storageBranchingContextUserInitializer;
        _storageBranchingContextDefaultInitializer = storageBranchingContextDefaultInitializer;
    }

    /// <summary>
    /// Обработчик события запроса к апи
    /// </summary>
    public async Task HandleAsync(long userId, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken)
    {
        // A null Identity is handled exactly like an unauthenticated one.
        if (claimsPrincipal.Identity is not null && claimsPrincipal.Identity.IsAuthenticated)
        {
            // If several claims share this type, FindFirst uses the first.
            var branchClaim = claimsPrincipal.FindFirst(BranchClaimName) ??
                              throw new Exception($"StorageBranchingOnApiRequest - User claim by key='{BranchClaimName}' not set. Please initialize user claim");
            // For example, "12" gives 12, while "abc" or a number outside the int range throws.
            if (!int.TryParse(branchClaim.Value, out var branchId))
            {
                throw new Exception($"StorageBranchingOnApiRequest - Cannot parse branchId from string value='{branchClaim.Value}'");
            }

            var deviceTokenClaim = claimsPrincipal.FindFirst(DeviceTokenClaim) ??
                                   throw new Exception($"StorageBranchingOnApiRequest - User claim by key='{DeviceTokenClaim}' not set. Please initialize user claim");
            var deviceToken = deviceTokenClaim.Value;
            // An empty claim value is rejected the same way as a missing claim.
            if (string.IsNullOrEmpty(deviceToken))
            {
                throw new Exception($"StorageBranchingOnApiRequest - Cannot parse deviceToken from string value='{deviceToken}'");
            }

            await _storageBranchingContextUserInitializer.InitAsync(branchId, userId, deviceToken, cancellationToken);
        }
        else
        {
            await _storageBranchingContextDefaultInitializer.InitAsync(cancellationToken);
        }
    }
}
