namespace Sellerix.Storage.DAL.Entities
{
    /// <summary>
    /// One item of a branch's storage, with the branch version at which it last changed.
    /// </summary>
    public class StorageItem
    {
        public int BranchId { get; set; }
        public long Id { get; set; }
        public string Grid { get; set; } = "";
        public int Version { get; set; }
        public byte[] Data { get; set; } = [];
    }
}
