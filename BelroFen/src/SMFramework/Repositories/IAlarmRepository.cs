/*
 * Repository contract for Alarm, adding nothing to IRepository<Alarm>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IAlarmRepository : IRepository<Alarm>
    {

	}
}
