/*
 * Repository for DTODashboardTransition rows built on BaseRepository; both constructors give the
 * base AppResources.DatabaseName, so every instance works on the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class TransitionDashboardRepository: BaseRepository<DTODashboardTransition>, ITransitionDashboardRepository
	{
        public TransitionDashboardRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public TransitionDashboardRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
