using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.DAL.Entities;

namespace Sellerix.Storage.DAL
{
    /// <summary>
    /// The storage database: branches, their storage items, users and users' devices.
    /// </summary>
    public class StorageDbContext : DbContext
    {
        public StorageDbContext(DbContextOptions<StorageDbContext> options)
            : base(options)
        {
        }

        public DbSet<Branch> Branches => Set<Branch>();
        public DbSet<StorageItem> StorageItems => Set<StorageItem>();
        public DbSet<StorageUser> Users => Set<StorageUser>();
        public DbSet<StorageUserDevice> UserDevices => Set<StorageUserDevice>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // An item id is unique within its branch; user ids come from the caller.
            modelBuilder.Entity<StorageItem>().HasKey(x => new { x.BranchId, x.Id });
            modelBuilder.Entity<StorageUser>().Property(x => x.Id).ValueGeneratedNever();
            modelBuilder.Entity<StorageUserDevice>().HasKey(x => new { x.UserId, x.DeviceToken });
        }
    }
}
