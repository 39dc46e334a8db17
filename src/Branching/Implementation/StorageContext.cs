using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Branching.Implementation
{
    /// <summary>
    /// The per-request storage context; one instance a scope, set by the initializers.
    /// </summary>
    public class StorageContext : IStorageContext
    {
        public int BranchId { get; private set; }
        public int BranchVersion { get; private set; }

        public void Init(int branchId, int branchVersion)
        {
            BranchId = branchId;
            BranchVersion = branchVersion;
        }
    }
}
