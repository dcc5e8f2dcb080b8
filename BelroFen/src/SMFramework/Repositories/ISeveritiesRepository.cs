/*
 * Repository contract for Severity, adding nothing to IRepository<Severity>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface ISeveritiesRepository : IRepository<Severity>
    {

	}
}
