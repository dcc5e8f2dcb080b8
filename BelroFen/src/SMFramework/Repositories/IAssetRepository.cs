/*
 * Repository contract for AssetNode, adding nothing to IRepository<AssetNode>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IAssetRepository : IRepository<AssetNode>
    {

	}
}
