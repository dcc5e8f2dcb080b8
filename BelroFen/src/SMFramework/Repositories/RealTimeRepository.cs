/*
 * Repository for RealTimeValue rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so every instance uses the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class RealTimeRepository  : BaseRepository<RealTimeValue>, IRealTimeRepository
	{
        public RealTimeRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public RealTimeRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
