namespace Sellerix.Storage.DAL.Entities
{
    /// <summary>
    /// A user's device and the branch version it last received, on the branch it received it on.
    /// </summary>
    public class StorageUserDevice
    {
        public long UserId { get; set; }
        public string DeviceToken { get; set; } = "";
        public int BranchId { get; set; }
        public int BranchVersion { get; set; }
    }
}
