namespace Sellerix.Storage.Branching.Interfaces
{
    /// <summary>
    /// Supplied by the library's caller: picks a user's branch at sign-in from the stored one (null
    /// for a new user) and the requested tags.
    /// </summary>
    public interface IUserBranchResolver
    {
        Task<int> ResolveAsync(int? storedBranchId, long userId, string? branchTags, CancellationToken cancellationToken);
    }
}
