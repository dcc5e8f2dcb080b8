/*
 * Repository contract for AlarmFilter, adding nothing to IRepository<AlarmFilter>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IAlarmFilterRepository : IRepository<AlarmFilter>
    {

	}
}
