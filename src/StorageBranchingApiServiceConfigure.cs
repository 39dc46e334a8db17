/*
 * Registers the API-side storage branching services. The caller's two resolver types and the base
 * branching setup go in first. The claim service, the HTTP context accessor and the per-request
 * handlers follow.
 */
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Storage.Branching.Api.Interfaces;
using Microsoft.Extensions.Configuration;
using Sellerix.Storage.Branching.Implementation;
using Sellerix.Storage.Branching.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
    public static class StorageBranchingApiServiceConfigure
    {
        /// <summary>
        /// TDefaultBranchResolver and TUserBranchResolver are the host's own resolver classes. The
        /// initializer and the authenticate handler here consume them through
        /// IDefaultBranchResolver and IUserBranchResolver.
        /// </summary>
        public static void AddApiStorageBranching<TDefaultBranchResolver, TUserBranchResolver>(
                    this IServiceCollection services, IConfiguration config)
            where TDefaultBranchResolver: class, IDefaultBranchResolver
            where TUserBranchResolver: class, IUserBranchResolver
        {
            DI.RegisterStorageResolvers<TDefaultBranchResolver, TUserBranchResolver>(services);
            DI.AddStorageBranching(services, config);

            // One shared instance is enough because StorageClaimService holds only constant claim
            // names and no per-request state.
            services.AddSingleton<IStorageClaimService, StorageClaimService>();
            // StorageContextUserClaimInitializer reads the current user through
            // IHttpContextAccessor, so the accessor must be registered.
            services.AddHttpContextAccessor();

            services.AddScoped<IStorageOnApiRequestHandler, StorageOnApiRequestHandler>();
            services.AddScoped<IStorageOnApiAuthenticateHandler, StorageOnApiAuthenticateHandler>();
            services.AddScoped<IStorageOnApiSyncStorageHandler, StorageOnApiSyncStorageHandler>();
            services.AddScoped<IStorageOnApiStorageBranchHandler, StorageOnApiStorageBranchHandler>();
            services.AddScoped<IStorageContextUserClaimInitializer, StorageContextUserClaimInitializer>();
            services.AddScoped<IStorageBranchingOnApiRequestHandler, StorageBranchingOnApiRequestHandler>();
            services.AddScoped<IStorageBranchingOnApiAuthenticateHandler, StorageBranchingOnApiAuthenticateHandler>();
            services.AddScoped<IStorageBranchingOnApiSyncStorageHandler, StorageBranchingOnApiSyncStorageHandler>();
            services.AddScoped<IStorageBranchingOnApiStorageBranchHandler, StorageBranchingOnApiStorageBranchHandler>();
        }
    }
}
