/*
 * Repository for Severity rows built on BaseRepository; both constructors give the base
 * AppResources.DatabaseName, so all instances share one database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
    public class SeveritiesRepository : BaseRepository<Severity>, ISeveritiesRepository
    {
        public SeveritiesRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public SeveritiesRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
