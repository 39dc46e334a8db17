namespace Sellerix.Storage
{
    /// <summary>
    /// Storage settings shared by the sync and data handlers. It stands in the enclosing namespace
    /// so that the handlers importing Sellerix.Storage.Common and those importing
    /// Sellerix.Storage.Branching.Interfaces see the same type.
    /// </summary>
    public interface IStorageHelper
    {
        /// <summary>
        /// Grids whose items are never sent to devices.
        /// </summary>
        string[] NotSyncGrids { get; }

        string[] GetNotSyncGrids();
    }
}
