using Microsoft.Extensions.DependencyInjection;

namespace Sellerix.Storage.DAL.Repository.Base
{
    /// <summary>
    /// Gives the repositories registered in the current scope.
    /// </summary>
    public class StorageReadOnlyRepositoryLibrary : IStorageReadOnlyRepositoryLibrary
    {
        private readonly IServiceProvider _serviceProvider;

        public StorageReadOnlyRepositoryLibrary(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public TRepository Get<TRepository>() where TRepository : notnull
            => _serviceProvider.GetRequiredService<TRepository>();
    }
}
