/*
 * Repository for Alarm rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so every instance uses the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class AlarmRepository : BaseRepository<Alarm>, IAlarmRepository
	{
        public AlarmRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public AlarmRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
