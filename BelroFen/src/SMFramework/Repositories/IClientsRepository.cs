/*
 * Repository contract for BaseClient, adding nothing to IRepository<BaseClient>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IClientsRepository : IRepository<BaseClient>
    {

	}
}
