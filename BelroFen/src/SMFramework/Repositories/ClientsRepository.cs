/*
 * Repository for BaseClient rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so every instance uses the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class ClientsRepository : BaseRepository<BaseClient>, IClientsRepository
	{
        public ClientsRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public ClientsRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
