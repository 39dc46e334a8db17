using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Entities;

namespace Sellerix.Storage.Branching.Implementation
{
    /// <summary>
    /// Users' branches, branch versions and device versions in the storage database.
    /// </summary>
    public class StorageBranchRepositoryService : IStorageBranchRepositoryService
    {
        private readonly StorageDbContext _dbContext;

        public StorageBranchRepositoryService(StorageDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public Task<int?> FindBranchIdAsync(long userId, CancellationToken cancellationToken)
            => _dbContext.Users.Where(x => x.Id == userId).Select(x => (int?)x.BranchId).FirstOrDefaultAsync(cancellationToken);

        public async Task SetUserBranchAsync(long userId, int branchId, CancellationToken cancellationToken)
        {
            var user = await _dbContext.Users.FindAsync([userId], cancellationToken);
            if (user == null)
            {
                _dbContext.Users.Add(new StorageUser { Id = userId, BranchId = branchId });
            }
            else
            {
                user.BranchId = branchId;
            }

            await _dbContext.SaveChangesAsync(cancellationToken);
        }

        public Task<int> GetBranchVersionAsync(int branchId, CancellationToken cancellationToken)
            => _dbContext.Branches.Where(x => x.Id == branchId).Select(x => x.Version).FirstAsync(cancellationToken);

        public Task<int> GetUserDeviceBranchVersionAsync(int branchId, long userId, string deviceToken, CancellationToken cancellationToken)
            => _dbContext.UserDevices
                .Where(x => x.UserId == userId && x.DeviceToken == deviceToken && x.BranchId == branchId)
                .Select(x => x.BranchVersion)
                .FirstOrDefaultAsync(cancellationToken);

        public async Task SetUserDeviceBranchVersionAsync(long userId, string deviceToken, int branchVersion, CancellationToken cancellationToken)
        {
            int branchId = await FindBranchIdAsync(userId, cancellationToken) ?? 0;
            var device = await _dbContext.UserDevices.FindAsync([userId, deviceToken], cancellationToken);
            if (device == null)
            {
                device = new StorageUserDevice { UserId = userId, DeviceToken = deviceToken };
                _dbContext.UserDevices.Add(device);
            }

            device.BranchId = branchId;
            device.BranchVersion = branchVersion;
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}
