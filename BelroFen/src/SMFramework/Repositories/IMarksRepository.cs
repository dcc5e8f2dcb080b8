/*
 * Repository of MarkItem rows, adding nothing to IRepository's operations.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IMarksRepository : IRepository<MarkItem>
    {

	}
}
