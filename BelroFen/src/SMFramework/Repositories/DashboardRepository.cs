/*
 * Repository for ElementoDashboard rows built on BaseRepository; both constructors give the base
 * AppResources.DatabaseName, so all instances share one database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class DashboardRepository : BaseRepository<ElementoDashboard>, IDashboardRepository
	{
        public DashboardRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public DashboardRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
