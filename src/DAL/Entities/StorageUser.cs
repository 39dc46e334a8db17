namespace Sellerix.Storage.DAL.Entities
{
    /// <summary>
    /// A user and the branch stored for them.
    /// </summary>
    public class StorageUser
    {
        public long Id { get; set; }
        public int BranchId { get; set; }
    }
}
