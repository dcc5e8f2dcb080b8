/*
 * Repository for AssetNode rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so all instances share one database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class AssetRepository : BaseRepository<AssetNode>, IAssetRepository
	{
        public AssetRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public AssetRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
