using Sellerix.Storage.DAL.Entities;

namespace Sellerix.Storage.DAL.Repository
{
    /// <summary>
    /// Read access to the branches.
    /// </summary>
    public interface IBranchRepository
    {
        IQueryable<Branch> Query();
    }
}
