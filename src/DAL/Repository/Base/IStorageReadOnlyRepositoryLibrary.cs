namespace Sellerix.Storage.DAL.Repository.Base
{
    /// <summary>
    /// Gives the read-only repositories by type.
    /// </summary>
    public interface IStorageReadOnlyRepositoryLibrary
    {
        TRepository Get<TRepository>() where TRepository : notnull;
    }
}
