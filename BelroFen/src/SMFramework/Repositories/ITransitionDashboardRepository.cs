/*
 * Repository contract for DTODashboardTransition, adding nothing beyond its IRepository base.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface ITransitionDashboardRepository : IRepository<DTODashboardTransition>
    {
    }
}
