/*
 * Repository for AlarmFilter rows built on BaseRepository; both constructors give the base
 * AppResources.DatabaseName, so every instance works on the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class AlarmFilterRepository : BaseRepository<AlarmFilter>, IAlarmFilterRepository
	{
        public AlarmFilterRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public AlarmFilterRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
