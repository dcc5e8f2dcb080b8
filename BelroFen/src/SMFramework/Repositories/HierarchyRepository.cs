/*
 * Repository for Hierarchy rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so all instances share one database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class HierarchyRepository : BaseRepository<Hierarchy>, IHierarchyRepository
	{
        public HierarchyRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public HierarchyRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
