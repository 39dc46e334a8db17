/*
 * Immutable carrier for one branch's id, name and tags, built by StorageOnApiStorageBranchHandler
 * from each active branch row.
 */
using Sellerix.Storage.Branching.Api.Interfaces;

namespace Sellerix.Storage.Branching.Api
{
	public class StorageBranchData : IStorageBranchData
	{
		public int BranchId { get; }
		public string BranchName { get; }
		public string BranchTags { get; }

		public StorageBranchData(int branchId, string branchName, string branchTags)
		{
			BranchId = branchId;
			BranchName = branchName;
			BranchTags = branchTags;
		}
 	}
}
