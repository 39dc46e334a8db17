namespace Sellerix.Storage.DAL.Entities
{
    /// <summary>
    /// A storage branch; its version is the version of its latest storage change.
    /// </summary>
    public class Branch
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Tags { get; set; } = "";
        public bool IsActive { get; set; }
        public DateTime? DeletedAt { get; set; }
        public int Version { get; set; }
    }
}
