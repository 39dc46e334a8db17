using Microsoft.Extensions.Configuration;

namespace Sellerix.Storage.Common
{
    /// <summary>
    /// Reads the not-synced grid names from the configuration section Storage:NotSyncGrids.
    /// </summary>
    public class StorageHelper : IStorageHelper
    {
        public StorageHelper(IConfiguration config)
        {
            NotSyncGrids = config.GetSection("Storage:NotSyncGrids").Get<string[]>() ?? [];
        }

        public string[] NotSyncGrids { get; }

        public string[] GetNotSyncGrids() => NotSyncGrids;
    }
}
