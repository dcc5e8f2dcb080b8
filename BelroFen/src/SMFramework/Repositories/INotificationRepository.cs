/*
 * Repository contract for Notification, adding nothing to IRepository<Notification>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface INotificationRepository : IRepository<Notification>
    {

	}
}
