/*
 * Repository contract for Hierarchy, adding nothing to IRepository<Hierarchy>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IHierarchyRepository : IRepository<Hierarchy>
    {

	}
}
