/*
 * On API authentication, reads the user's stored branch, lets the resolver choose the branch to
 * use, saves it back when it changed, and initializes the user's branching context with it. The
 * branch id is returned together with a branch claim and a device-token claim for the caller to
 * attach to the identity. StorageBranchingOnApiRequestHandler later reads these claims by the same
 * names on every request.
 */
using System.Security.Claims;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;

namespace Sellerix.Storage.Branching.Api;

/// <summary>
/// Обработчик события аутентификации по апи
/// </summary>
class StorageBranchingOnApiAuthenticateHandler : IStorageBranchingOnApiAuthenticateHandler
{
    /// <summary>
    /// Claim types that StorageBranchingOnApiRequestHandler looks up by identical strings, so both
    /// sets of constants must stay equal.
    /// </summary>
    private const string BranchClaimName = "Branch";
    private const string DeviceTokenClaim = "DeviceToken";
    private readonly IUserBranchResolver _userBranchResolver;
    private readonly IStorageBranchingContextUserInitializer _storageBranchingContextUserInitializer;
    private readonly IStorageBranchRepositoryService _storageRepositoryService;

    /// <inheritdoc />
    public StorageBranchingOnApiAuthenticateHandler(
        IUserBranchResolver userBranchResolver,
        IStorageBranchingContextUserInitializer storageBranchingContextUserInitializer,
        IStorageBranchRepositoryService storageRepositoryService)
    {
        _userBranchResolver = userBranchResolver;
        _storageBranchingContextUserInitializer = storageBranchingContextUserInitializer;
        _storageRepositoryService = storageRepositoryService;
    }

    /// <summary>
    /// Обработчик события аутентификации по апи
    /// </summary>
    public async Task<(int, (Claim, Claim))> HandleAsync(long userId, string deviceToken, string? branchTags, CancellationToken cancellationToken)
    {
        var gameUserBranchId = await _storageRepositoryService.FindBranchIdAsync(userId, cancellationToken);
        var branchId = await _userBranchResolver.ResolveAsync(gameUserBranchId, userId, branchTags, cancellationToken);
        // Writes only when no branch was stored or the resolver picked another one: stored 3,
        // resolved 5 writes 5; stored 5, resolved 5 skips the write.
        if (gameUserBranchId is null || branchId != gameUserBranchId.Value)
        {
            await _storageRepositoryService.SetUserBranchAsync(userId, branchId, cancellationToken);
        }

        await _storageBranchingContextUserInitializer.InitAsync(branchId, userId, deviceToken, cancellationToken);
        // Stored as a decimal string, which the request handler turns back into an int with
        // int.TryParse.
        var branchClaim = new Claim(BranchClaimName, branchId.ToString());
        var deviceTokenClaim = new Claim(DeviceTokenClaim, deviceToken);
        
        return (branchId, (branchClaim, deviceTokenClaim));
    }
}
