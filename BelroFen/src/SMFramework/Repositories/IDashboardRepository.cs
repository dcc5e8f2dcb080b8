/*
 * Repository contract for ElementoDashboard, adding nothing beyond IRepository<ElementoDashboard>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IDashboardRepository : IRepository<ElementoDashboard>
    {

	}
}
