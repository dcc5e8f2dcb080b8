/*
 * Repository contract for Signal, adding nothing to IRepository<Signal>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface ISignalRepository : IRepository<Signal>
    {

	}
}
