/*
 * Per-request entry point that sets up the storage context by handing off to the claim-based
 * initializer and returning its context.
 */
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Branching.Implementation;
using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
    internal class StorageOnApiRequestHandler : IStorageOnApiRequestHandler
	{
		private readonly IStorageContextUserClaimInitializer _storageContextUserClaimInitializer;

        public StorageOnApiRequestHandler(IStorageContextUserClaimInitializer storageContextUserClaimInitializer)
        {
            _storageContextUserClaimInitializer = storageContextUserClaimInitializer;
        }


        public async Task<IStorageContext> HandleAsync(CancellationToken cancellationToken)
        {
			// Propagates whatever InitContextUserClaimAsync throws, such as a missing HttpContext
			// or invalid claims on an authenticated user.
			return await _storageContextUserClaimInitializer.InitContextUserClaimAsync(cancellationToken);
        }
	}
}
