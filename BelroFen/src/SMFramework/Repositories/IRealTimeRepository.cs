/*
 * Repository of RealTimeValue rows, adding nothing to IRepository's operations.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IRealTimeRepository : IRepository<RealTimeValue>
    {

	}
}
