/*
 * Settles which branch a user belongs to at sign-in. It loads the stored branch and lets the user
 * resolver pick a branch from it and the tags. It saves that choice when it differs, initializes
 * the storage context for the branch, and returns claims naming the branch and device token.
 */
using System.Security.Claims;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
	internal class StorageOnApiAuthenticateHandler : IStorageOnApiAuthenticateHandler
    {
        private readonly IUserBranchResolver _userBranchResolver;
        private readonly IStorageContextInitializer _storageContextInitializer;
        private readonly IStorageBranchRepositoryService _storageRepositoryService;
        private readonly IStorageClaimService _storageClaimService;

        public StorageOnApiAuthenticateHandler(
            IUserBranchResolver userBranchResolver,
            IStorageContextInitializer storageContextInitializer,
            IStorageBranchRepositoryService storageRepositoryService,
            IStorageClaimService storageClaimService)
        {
            _userBranchResolver = userBranchResolver;
            _storageContextInitializer = storageContextInitializer;
            _storageRepositoryService = storageRepositoryService;
            _storageClaimService = storageClaimService;
        }

        public async Task<(int branchId, (Claim branchClaim, Claim deviceTokenClaim))> HandleAsync(
                        long userId, string deviceToken, string? branchTags, CancellationToken cancellationToken)
        {
			// A null result is treated below as no stored branch, and the resolver still receives
			// it.
			int? gameUserBranchId = await _storageRepositoryService.FindBranchIdAsync(userId, cancellationToken);
            int branchId = await _userBranchResolver.ResolveAsync(gameUserBranchId, userId, branchTags, cancellationToken);
            // Writes only on a change: stored 3 resolved to 5 saves 5, and stored 3 resolved to 3
            // writes nothing. When nothing is stored, the result is always saved.
            if (!gameUserBranchId.HasValue || branchId != gameUserBranchId.Value)
            {
                await _storageRepositoryService.SetUserBranchAsync(userId, branchId, cancellationToken);
            }

            await _storageContextInitializer.InitAsync(branchId, cancellationToken);

            // These claims carry the names that StorageClaimService.Validate reads on later
            // requests.
            var claims = _storageClaimService.Get(branchId, deviceToken);
            return (branchId, claims);
        }
    }
}
