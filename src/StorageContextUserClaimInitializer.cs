/*
 * Builds the per-request storage context from the signed-in user's claims. Anonymous requests take
 * the base class's InitAsync path. Authenticated requests must carry valid claims, and the context
 * gets their branch plus the version stored for that user's device, or the branch's current
 * version when none is stored. UpdateAsync records a newly synced version for the device and
 * re-inits the context, keeping its branch id.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Implementation;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
    public class StorageContextUserClaimInitializer : StorageContextInitializer, IStorageContextUserClaimInitializer
    {
		/// <summary>
		/// This is the same repository service that is passed to the base class, kept here for the
		/// user-device version calls.
		/// </summary>
		private readonly IStorageBranchRepositoryService _storageRepositoryService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IStorageClaimService _storageClaimService;

		public StorageContextUserClaimInitializer(
						IStorageBranchRepositoryService storageRepositoryService,
						IHttpContextAccessor httpContextAccessor,
						StorageContext storageContext,
						IDefaultBranchResolver defaultBranchResolver,
						IStorageClaimService storageClaimService)
			: base(storageRepositoryService, storageContext, defaultBranchResolver)
		{
			_storageRepositoryService = storageRepositoryService;
			_httpContextAccessor = httpContextAccessor;
			_storageClaimService = storageClaimService;
		}

        public async Task<IStorageContext> InitContextUserClaimAsync(CancellationToken cancellationToken)
        {
			// Fails when called outside an HTTP request, where the accessor has no context.
			if (_httpContextAccessor.HttpContext == null)
			{
				throw new Exception($"{nameof(StorageContextUserClaimInitializer)}.{nameof(InitContextUserClaimAsync)} - {nameof(_httpContextAccessor.HttpContext)} not set.");
            }

            ClaimsPrincipal claimsPrincipal = _httpContextAccessor.HttpContext.User;
            if (claimsPrincipal.Identity is not { IsAuthenticated: true })
            {
                return await base.InitAsync(cancellationToken);
			}

			if (!_storageClaimService.Validate(claimsPrincipal, out long userId, out int branchId, out string deviceToken, out string? errorMessage))
			{
				// An authenticated request without valid branch and device claims is an error, not
				// a fallback to the anonymous path.
				throw new Exception($"{nameof(StorageContextUserClaimInitializer)}.{nameof(InitContextUserClaimAsync)} - {errorMessage}.");
			}

			int branchVersion = await _storageRepositoryService.GetUserDeviceBranchVersionAsync(branchId, userId, deviceToken, cancellationToken);
			// Zero is taken as no version stored for this user and device. The branch's current
			// version, say 12, is then used, giving Init(branchId, 12).
			if (branchVersion == 0)
			{
				branchVersion = await _storageRepositoryService.GetBranchVersionAsync(branchId, cancellationToken);
            }

            StorageContext.Init(branchId, branchVersion);

            return StorageContext;
        }

        public async Task UpdateAsync(int branchVersion, CancellationToken cancellationToken)
        {
			if (_httpContextAccessor.HttpContext == null)
			{
				throw new Exception($"{nameof(StorageContextUserClaimInitializer)}.{nameof(UpdateAsync)} - {nameof(_httpContextAccessor.HttpContext)} not set.");
			}

			ClaimsPrincipal claimsPrincipal = _httpContextAccessor.HttpContext.User;
			if (!_storageClaimService.Validate(claimsPrincipal, out long userId, out _, out string deviceToken, out string? errorMessage))
			{
				throw new Exception($"{nameof(StorageContextUserClaimInitializer)}.{nameof(UpdateAsync)} - {errorMessage}.");
			}

			await _storageRepositoryService.SetUserDeviceBranchVersionAsync(userId, deviceToken, branchVersion, cancellationToken);
            // The claim's branch id is discarded. The context keeps the BranchId set earlier in
            // the scope, for example by InitContextUserClaimAsync.
            StorageContext.Init(StorageContext.BranchId, branchVersion);
		}
    }
}
