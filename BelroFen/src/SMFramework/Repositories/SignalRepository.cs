/*
 * Repository for Signal rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so every instance uses the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class SignalRepository : BaseRepository<Signal>, ISignalRepository
	{
        public SignalRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public SignalRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
