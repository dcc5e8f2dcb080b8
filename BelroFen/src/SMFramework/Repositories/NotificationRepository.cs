/*
 * Repository for Notification rows built on BaseRepository; both constructors give the base
 * AppResources.DatabaseName, so all instances share one database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class NotificationRepository : BaseRepository<Notification>, INotificationRepository
	{
        public NotificationRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public NotificationRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
