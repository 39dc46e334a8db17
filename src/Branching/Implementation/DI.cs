using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Common;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Repository;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Logic;

namespace Sellerix.Storage.Branching.Implementation
{
    /// <summary>
    /// Registers the storage core: database, repositories, storage logic and the per-request context.
    /// </summary>
    public static class DI
    {
        /// <summary>
        /// Registers the caller's two resolvers, scoped, so that they may use the scoped repositories.
        /// </summary>
        public static void RegisterStorageResolvers<TDefaultBranchResolver, TUserBranchResolver>(IServiceCollection services)
            where TDefaultBranchResolver : class, IDefaultBranchResolver
            where TUserBranchResolver : class, IUserBranchResolver
        {
            services.AddScoped<IDefaultBranchResolver, TDefaultBranchResolver>();
            services.AddScoped<IUserBranchResolver, TUserBranchResolver>();
        }

        /// <summary>
        /// Uses the SQLite connection string ConnectionStrings:Storage and the grid names under
        /// Storage:NotSyncGrids.
        /// </summary>
        public static void AddStorageBranching(IServiceCollection services, IConfiguration config)
        {
            var dbContextOptions = new DbContextOptionsBuilder<StorageDbContext>()
                .UseSqlite(config.GetConnectionString("Storage"))
                .Options;
            StorageLogic.DbContextOptions = dbContextOptions;
            services.AddSingleton(dbContextOptions);
            services.AddScoped<StorageDbContext>();

            services.AddSingleton<IStorageHelper>(new StorageHelper(config));
            services.AddScoped<IStorageLogic, StorageLogic>();
            services.AddScoped<IBranchRepository, BranchRepository>();
            services.AddScoped<IStorageReadOnlyRepositoryLibrary, StorageReadOnlyRepositoryLibrary>();
            services.AddScoped<IStorageBranchRepositoryService, StorageBranchRepositoryService>();

            // One context a scope, whichever name it is asked for by, and one initializer serving
            // all its interfaces.
            services.AddScoped<StorageContext>();
            services.AddScoped<IStorageContext>(sp => sp.GetRequiredService<StorageContext>());
            services.AddScoped<StorageContextInitializer>();
            services.AddScoped<IStorageContextInitializer>(sp => sp.GetRequiredService<StorageContextInitializer>());
            services.AddScoped<IStorageBranchingContextUserInitializer>(sp => sp.GetRequiredService<StorageContextInitializer>());
            services.AddScoped<IStorageBranchingContextDefaultInitializer>(sp => sp.GetRequiredService<StorageContextInitializer>());
        }
    }
}
