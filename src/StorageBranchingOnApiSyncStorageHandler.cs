/*
 * Syncs storage for the branch id held in the shared IStorageContext, not one taken from claims.
 * It compares the client's version with the branch's current version and returns null data when
 * they match. Otherwise it syncs from the requested version, which falls back to 0 when it is out
 * of range. It then re-initializes the user context with the branch version. The DeviceToken claim
 * is needed only on the sync path.
 */
using System.Security.Claims;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Common;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Logic;

namespace Sellerix.Storage.Branching.Api;

/// <summary>
/// Обработчик события синхронизации стораджа
/// </summary>
class StorageBranchingOnApiSyncStorageHandler : IStorageBranchingOnApiSyncStorageHandler
{
    private const string DeviceTokenClaim = "DeviceToken";
    private readonly IStorageHelper _storageHelper;
    private readonly IStorageContext _storageContext;
    private readonly IStorageBranchRepositoryService _storageBranchRepositoryService;
    private readonly IStorageBranchingContextUserInitializer _storageBranchingContextUserInitializer;

    /// <inheritdoc />
    public StorageBranchingOnApiSyncStorageHandler(
        IStorageHelper storageHelper,
        IStorageContext storageContext,
        IStorageBranchRepositoryService storageBranchRepositoryService,
        IStorageBranchingContextUserInitializer storageBranchingContextUserInitializer)
    {
        _storageContext = storageContext;
        _storageBranchRepositoryService = storageBranchRepositoryService;
        _storageBranchingContextUserInitializer = storageBranchingContextUserInitializer;
        _storageHelper = storageHelper;
    }

    /// <summary>
    /// Обработчик синхронизации стораджа
    /// </summary>
    public async Task<Tuple<Dictionary<long, byte[]>?, int>> HandleAsync(long userId, int requestedVersion, ClaimsPrincipal claimsPrincipal, CancellationToken cancellationToken)
    {
        // Current version of the context's branch, used both to check the client and to pass to
        // the context initializer.
        var branchVersion = await _storageBranchRepositoryService.GetBranchVersionAsync(_storageContext.BranchId, cancellationToken);
        // An up-to-date client gets a null dictionary meaning nothing to send. This path skips the
        // device-token check and the context initialization.
        if (requestedVersion == branchVersion)
        {
            return new Tuple<Dictionary<long, byte[]>?, int>(null, branchVersion);
        }

        // Negative versions, or versions ahead of the branch, force a full sync. With the branch
        // at 7, a request for 9 or -1 becomes 0, while a request for 4 syncs from 4.
        if (requestedVersion < 0 || requestedVersion > branchVersion)
        {
            requestedVersion = 0;
        }
        // A missing or empty device-token claim throws here, before any storage is read.
        var deviceTokenClaim = claimsPrincipal.FindFirst(DeviceTokenClaim) ??
                               throw new Exception($"StorageBranchingOnApiRequest - User claim by key='{DeviceTokenClaim}' not set. Please initialize user claim");
        var deviceToken = deviceTokenClaim.Value;
        if (string.IsNullOrEmpty(deviceToken))
        {
            throw new Exception($"StorageBranchingOnApiRequest - Cannot parse deviceToken from string value='{deviceToken}'");
        }

        // The sync runs before the initializer, which receives the branch version read at the
        // start, not the version inside syncResult.
        var syncResult = await StorageLogic.SyncStorageAsync(_storageContext.BranchId, requestedVersion, _storageHelper.GetNotSyncGrids(), cancellationToken);
        await _storageBranchingContextUserInitializer.InitAsync(_storageContext.BranchId, userId, deviceToken, branchVersion, cancellationToken);

        // The returned version is the one SyncStorageAsync produced.
        return syncResult;
    }
}
