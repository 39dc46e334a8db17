using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.DAL.Entities;

namespace Sellerix.Storage.DAL.Repository
{
    /// <summary>
    /// Branches of the storage database, read without change tracking.
    /// </summary>
    public class BranchRepository : IBranchRepository
    {
        private readonly StorageDbContext _dbContext;

        public BranchRepository(StorageDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IQueryable<Branch> Query() => _dbContext.Branches.AsNoTracking();
    }
}
